namespace PhotoInsightCore.Servers
{
    public interface IServiceServer
    {
        void Start();
    }
}
