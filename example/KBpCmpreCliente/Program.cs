using System;
using KBpCmpreBD;

namespace KBpCmpreCliente
{
    /// <summary>
    /// Does the COM client's part: args are host:port, the service's name, the user and the password.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            var servidor = new KBpCmpre();
            servidor.Set_Appserver(args[0], args[1]);
            object datosSalida;
            string error;
            Console.WriteLine("ProgramLogin: " + servidor.ProgramLogin(new object[] { args[2], args[3] }, out datosSalida, out error) + " " + error);
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            Console.WriteLine("AS_GetProviderNames: " + servidor.AS_GetProviderNames());
            servidor.Dispose();
        }
    }
}
