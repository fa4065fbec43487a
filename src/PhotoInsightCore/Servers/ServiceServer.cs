using System.IO;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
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
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(JsonConvert.SerializeObject(new ServiceStatus {Op = ServiceClient.LastStatus}, new StringEnumConverter()));
            }
        }
    }
}
