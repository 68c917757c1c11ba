using System.ServiceModel;

namespace KactusDiscovery {

    /// <summary>
    /// Connects to the application server: valueA is its host name and valueB its TCP port. The
    /// contract requires a session, which net.tcp provides.
    /// </summary>
    public class ServiceWrapper<T> {

        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB) {
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
