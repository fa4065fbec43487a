namespace PhotoInsightCore.Interfaces
{
    public interface IServiceClient
    {
        void UpdateStatus(ServiceStatus.Operation operation);
    }
}
