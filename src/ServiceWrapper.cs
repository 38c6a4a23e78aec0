using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a net.tcp channel of contract T to the application server named by the address pair
    /// that Set_Appserver receives: valueA is the host name and valueB the TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly T channel;

        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        /// <summary>
        /// The channel is also an IClientChannel, which KNmItalt.Dispose closes or aborts.
        /// </summary>
        public T Channel
        {
            get { return channel; }
        }
    }
}
