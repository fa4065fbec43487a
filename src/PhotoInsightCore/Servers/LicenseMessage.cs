using Newtonsoft.Json;

namespace PhotoInsightCore.Servers
{
    public class LicenseMessage
    {
        public enum Operation
        {
            Registered,
            Unregistered
        }

        [JsonProperty(Required = Required.Always)]
        public Operation Op { get; set; }
    }
}
