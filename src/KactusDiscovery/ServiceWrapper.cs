using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the client channel to the application server: net.tcp, which gives the session the
    /// contract requires, with no security, at net.tcp://{servidor}/{servicio}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The channel created by the constructor.
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// Creates the channel to the service servicio on the server servidor, given as host:port.
        /// </summary>
        public ServiceWrapper(string servidor, string servicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = factory.CreateChannel();
        }
    }
}
