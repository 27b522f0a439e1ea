using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF (net.tcp con TLS, con sesión) hacia el servicio valueB del servidor de aplicaciones valueA (host:puerto).
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            ChannelFactory<T> factory = new ChannelFactory<T>(binding,
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            this.Channel = factory.CreateChannel();
        }
    }
}
