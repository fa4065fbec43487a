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
    }
}
