using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PhotoInsightCore.Interfaces
{
    /// <summary>How far the service has started, as told to the desktop program.</summary>
    public class ServiceStatus
    {
        public enum Operation
        {
            StartServiceClient,
            StartIocContainer,
            BeginUpgradeDatabase,
            BeginValidateDatabase,
            EndValidateDatabase
        }

        public Operation Op { get; set; }

        /// <summary>Writes the status as JSON, with the operation's name, then closes the stream.</summary>
        internal static void Write(Stream stream, Operation operation)
        {
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(JsonConvert.SerializeObject(new ServiceStatus {Op = operation}, new StringEnumConverter()));
            }
        }
    }
}
