// Stand-in for the application server behind IKBpCmpreWCF, not that server: it answers the
// contract's calls from one SQLite database kept in memory, so that KBpCmpre can be run and tested.
using System;
using System.ServiceModel;
using System.Threading;
using KBpCmpreBD.ServiceReference;

namespace KBpCmpreServer
{
    public static class Program
    {
        static void Main(string[] args)
        {
            ServiceHost host = AbrirHost(args.Length > 0 ? args[0] : "localhost:8523", args.Length > 1 ? args[1] : "KBpCmpreWCF");
            Console.WriteLine(host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at net.tcp://{pStDireccion}/{pStServicio}; pStDireccion is host:port.
        /// </summary>
        public static ServiceHost AbrirHost(string pStDireccion, string pStServicio)
        {
            var host = new ServiceHost(typeof(ServicioKBpCmpre));
            host.AddServiceEndpoint(typeof(IKBpCmpreWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + pStDireccion + "/" + pStServicio);
            host.Open();
            return host;
        }
    }
}
