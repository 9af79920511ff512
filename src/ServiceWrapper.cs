using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session channel to the application server: pStServidor is its host:port and
    /// pStServicio the service's name, reached over net.tcp because the contract requires a session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStServicio)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + pStServidor + "/" + pStServicio));
            Channel = factory.CreateChannel();
        }
    }
}
