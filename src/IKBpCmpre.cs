/*
 * Declares the COM-visible contract that KBpCmpre implements. Set_Appserver picks the server and
 * service and must be called before the others. ProgramLogin's input is kept for reconnects. The
 * other members pass array-packed data to the remote service.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace KBpCmpreBD
{
    [ComVisible(true)]
    [Guid("672D123A-306F-4469-9077-56E164AF989F")]

    public interface IKBpCmpre
    {
        void Set_Appserver(string pStServidor, string pStServicio);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
