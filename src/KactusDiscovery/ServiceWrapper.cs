namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Builds the WCF channel of T to the application server at address (host:port) for the
    /// service serviceName. The channel is opened by WCF on its first call.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string address, string serviceName)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + address + "/" + serviceName));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
