using System;
using System.Net.Sockets;

namespace PhotoInsightCore.Servers
{
    public class LicenseServer : Server, ILicenseServer
    {
        public LicenseServer() : base(31420)
        {
        }

        public event Action<LicenseMessage> LicenseChanged;

        protected override void Serve(NetworkStream stream)
        {
            LicenseChanged?.Invoke(ReadMessage<LicenseMessage>(stream));
        }
    }
}
