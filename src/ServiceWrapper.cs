using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session channel to the application server: valueA is its host:port and valueB
    /// the service's name, reached over net.tcp because the contract requires a session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
