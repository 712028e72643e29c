using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Builds a session channel of the contract T to the application server at pStServidor (host)
    /// and pStPuerto (port), over net.tcp with no security, at the address named after the contract.
    /// </summary>
    public class ServiceWrapper<T>
    {
        ChannelFactory<T> g_factory;

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name);
            g_factory = new ChannelFactory<T>(binding, address);
        }

        /// <summary>
        /// A new channel on every read.
        /// </summary>
        public T Channel
        {
            get { return g_factory.CreateChannel(); }
        }
    }
}
