using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server at net.tcp://{host}/{service}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <param name="host">The application server's host and port, for example localhost:8523.</param>
        /// <param name="service">The service's name on that server.</param>
        public ServiceWrapper(string host, string service)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + "/" + service));
            Channel = factory.CreateChannel();
        }
    }
}
