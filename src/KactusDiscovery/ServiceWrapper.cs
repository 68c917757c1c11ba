using System.ServiceModel;

namespace KactusDiscovery {

    /// <summary>
    /// Connects to the application server at its host name and TCP port. The contract requires a
    /// session, which net.tcp provides.
    /// </summary>
    public class ServiceWrapper<T> {

        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port) {
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
