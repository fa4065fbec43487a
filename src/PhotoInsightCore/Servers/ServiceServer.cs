using System.Net.Sockets;
using PhotoInsightCore.Interfaces;

namespace PhotoInsightCore.Servers
{
    /// <summary>Tells a desktop program that starts later how far the service has come.</summary>
    public class ServiceServer : Server, IServiceServer
    {
        public ServiceServer() : base(31421)
        {
        }

        protected override void Serve(NetworkStream stream)
        {
            ServiceStatus.Write(stream, ServiceClient.LastStatus);
        }
    }
}
