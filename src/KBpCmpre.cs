/*
 * Bridges COM clients to a remote WCF service, passing IAppServer provider calls and extra
 * business calls over one sessionful channel held in com. Set_Appserver must run first: it builds
 * that channel and records the server and service. ProgramLogin records its input, and
 * InicializaServer uses both to rebuild the channel and log in again. Each method converts COM
 * values such as DBNull and boxed arrays into the object[] the contract expects, and turns service
 * faults and other exceptions into COMException. Only AS_ApplyUpdates, AS_GetRecords,
 * AS_DataRequest, AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL reconnect and
 * retry once after a lost connection. Dispose closes or aborts the channel.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml.Serialization;
using KactusDiscovery;

namespace KBpCmpreBD
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("B4520ADF-AD21-483B-A78A-7E716C75B6E0")]
    [ProgId("KBpCmpreBD.KBpCmpre")]
    public class KBpCmpre : IKBpCmpre, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the remote service. It stays null until Set_Appserver runs, so a call made
        /// before that fails inside its try and surfaces as a COMException.
        /// </summary>
        ServiceReference.IKBpCmpreWCF com;
        /// <summary>
        /// Login input saved by ProgramLogin; InicializaServer replays it to log in again on a new
        /// channel.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror only receive the out values of that replayed login; when the
        /// login returns 1, the error text becomes the COMException message.
        /// </summary>
        private Object g_data_out;
        private String g_Txterror;

        /// <summary>
        /// Server and service last passed to Set_Appserver, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private String g_Servidor;
        private String g_Servicio;

        /// <summary>
        /// User-facing text appended to the exception type name when a call times out or, in some
        /// methods, loses its connection. A timeout in AS_DataRequest, for example, yields
        /// System.TimeoutException followed directly by this text, with no separator.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Retries once after reconnecting on CommunicationException. A failure during the retry is
        /// not caught here and reaches the COM caller as is. A timeout reconnects without a retry,
        /// because the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a Null
                // variant instead of a null reference.
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch(FaultException ex)
            {
                // Service faults keep only their message; the exception type name is prefixed only
                // for the other exception kinds.
                throw new COMException(ex.Message);
            }
            catch(CommunicationException ex)
            {
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                // The channel is rebuilt so the next call starts on a fresh session, but this
                // caller still receives the timeout error.
                throw new COMException(ex.GetType().FullName + Message);


            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text from the caller is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // A DBNull Params becomes an empty string, which the next step wraps as the
            // one-element array { "" }. This is the same shape AS_DataRequest and Generic send for
            // DBNull.
            if(Params is System.DBNull)
                Params = "";


            object[] parametros;
            // An array variant is sent as is. Any other single value, such as a string or number,
            // is wrapped in a new one-element array because the contract takes object[].
            if (Params is object[] && !(Params is System.DBNull))
                parametros = (object[])Params;
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Params is reset to an empty string after each successful call, so whatever the
                // service wrote back into parametros through ref is not returned to the caller.
                Params = "";
                return result;
           }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return result;


            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here reconnects and repeats
                // the read. A failure on that repeat is not caught by these handlers.
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;
            // Any non-DBNull Data must already be an array. This cast runs before the try, so
            // another type escapes as an InvalidCastException instead of a COMException.
            if (!(Data is DBNull))
                parametros = (object[])Data;
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException ex)
            {
                // No reconnect happens on timeout here, unlike in AS_GetRecords; the existing
                // channel is kept for the next call.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Same reconnect-and-retry-once pattern as the other AS_ reads; if the retried
                // call fails, that failure is not caught.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

          /// <summary>
          /// Row requests follow the same pattern: faults keep their message, a lost connection
          /// reconnects and retries once, and a timeout only reports.
          /// </summary>
          public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A lost connection is reported with its own message and no reconnect, so this
                // method never sends the command a second time. Later calls still use the same
                // channel unless Set_Appserver is called.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so InicializaServer can log in again with the same data
                // even if this attempt fails.
                g_data_in = p_data_in;
                object[] parametros = (object[])p_data_in;
                object[] parametrosOut;
                int result = com.ProgramLogin(parametros, out parametrosOut, out p_txtError);
                p_data_out = parametrosOut;
                return result;
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection and timeout failures do not throw; the caller gets 0, a boxed 0 in
                // p_data_out and the exception text. InicializaServer treats only 1 as failure, so
                // a reconnect whose login fails this way still goes on to the retried call.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;

            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Other errors become a COMException with the message only. This includes the
                // InvalidCastException raised when p_data_in is not an array.
                throw new COMException(ex.Message);

            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parametros;
            // DBNull input is sent as { "" }. Any other value must be an array, and this cast sits
            // before the try.
            if (pDataIN is DBNull)
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            else
                parametros = (object[])pDataIN;

            try
            {
                object[] parametrosOut;
                int result  =  com.Generic(parametros, out parametrosOut);
                pDataOUT = parametrosOut;
                return result;
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic never reconnects; a lost connection is reported with the inactivity
                // text, just like a timeout.
                throw new COMException(ex.GetType().FullName + Message);

            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From this method on, messages separate the exception type name from the text
                // with two spaces, unlike the AS_ methods above.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The program code is passed unchanged. Failures are mapped as in
                // BuscarFechaServidor, with no reconnect.
                com.ActualizarSalidas(pStCodProg);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {

                // This cast is inside the try, so a non-array pArrPrograma reaches the caller as a
                // COMException naming System.InvalidCastException.
                object[] parametros = (object[])pArrPrograma;
                object[] dataout;
                com.BuscarPathProgramaArreglo(parametros, pStParams, pStTipUsua, pStCodUsua, out dataout);
                // The array returned by the service is handed back boxed as an object variant.
                pDataOUT = dataout;

            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                // The service's int result is returned unchanged. There is no retry, so a failed
                // call is never repeated.
                return com.GenerarRMT(parametros);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                // Nothing is returned, so the caller learns of a failure only through the
                // COMException.
                com.AsignaEmpresa(parametros);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, this retries once after reconnecting on CommunicationException,
        /// and a timeout reconnects without a retry, because the server may already have run the SQL.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                object[] parametrosOut;
                int result = com.EjecutarSQL(parametros, out parametrosOut, out pStError);
                pDataOUT = parametrosOut;
                return result;
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // The input is cast again because the first cast's variable is out of scope in
                // this handler. A bad cast or a failed retry here is not caught by the sibling
                // handlers.
                object[] parametros = (object[])pDataIN;
                object[] parametrosOut;
                int result = com.EjecutarSQL(parametros, out parametrosOut, out pStError);
                pDataOUT = parametrosOut;
                return result;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }


        }

        /// <summary>
        /// Rebuilds the channel from the stored server and service, then replays the stored login;
        /// both must have been set by earlier Set_Appserver and ProgramLogin calls. Only a login
        /// result of 1 throws, and it throws with the service's error text.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            
           
                // Stored before the channel is built, so InicializaServer can reuse these values.
                g_Servidor = pStServidor;
                g_Servicio = pStServicio;
            // Aborts the previous channel before replacing it.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The channel comes from a new ServiceWrapper built from the two strings. Because the
            // contract requires a session, a new channel starts a new session, and
            // InicializaServer logs in again right after this.
            com = new ServiceWrapper<ServiceReference.IKBpCmpreWCF>(pStServidor, pStServicio).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead;
                // a channel in any other state is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
