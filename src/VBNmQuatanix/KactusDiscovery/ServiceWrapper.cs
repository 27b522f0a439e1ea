using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF (net.tcp con TLS, con sesión) hacia el servicio de nombre servicio en el servidor de aplicaciones servidor (host:puerto).
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string servicio)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            // TLS here authenticates only the server; the client sends no certificate.
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            ChannelFactory<T> factory = new ChannelFactory<T>(binding,
                new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            this.Channel = factory.CreateChannel();
        }
    }
}
