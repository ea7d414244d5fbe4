using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF channel to the app server at net.tcp://valueA:valueB/{contract name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// valueA is the app server's host name and valueB its port.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> vFabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            Channel = vFabrica.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
