using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;

namespace PhotoInsightCore.Servers
{
    /// <summary>
    /// Listens on 127.0.0.1:port from Start until Stop and serves one connection at a time. A
    /// connection that fails is logged and the next one is served.
    /// </summary>
    public abstract class Server
    {
        private readonly TcpListener listener;
        private volatile bool running;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected Server(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            running = true;
            new Thread(Listen) {IsBackground = true, Name = GetType().Name}.Start();
        }

        public void Stop()
        {
            running = false;
            listener.Stop();
        }

        protected abstract void Serve(NetworkStream stream);

        /// <summary>Reads the stream to its end as one JSON message whose operation is named.</summary>
        protected static T ReadMessage<T>(Stream stream) where T : class
        {
            string text = new StreamReader(stream).ReadToEnd();
            return JsonConvert.DeserializeObject<T>(text, new StringEnumConverter {AllowIntegerValues = false}) ??
                   throw new JsonSerializationException("Empty message");
        }

        private void Listen()
        {
            while (running)
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        Serve(client.GetStream());
                    }
                }
                catch (Exception e)
                {
                    if (running)
                        Logger.Error(e, $"{GetType().Name} could not serve a connection");
                }
            }
        }
    }
}
