using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NLog;

namespace PhotoInsightCore.Interfaces
{
    /// <summary>Sends each status to the desktop program, which listens on 127.0.0.1:port.</summary>
    public class ServiceClient : IServiceClient
    {
        private readonly int port;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public ServiceClient(int port)
        {
            this.port = port;
        }

        public static ServiceStatus.Operation LastStatus { get; private set; }

        public void UpdateStatus(ServiceStatus.Operation operation)
        {
            LastStatus = operation;
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    ServiceStatus.Write(client.GetStream(), operation);
                }
            }
            catch (Exception e) when (e is SocketException || e is IOException)
            {
                Logger.Info($"No desktop program got status {operation}: {e.Message}");
            }
        }
    }
}
