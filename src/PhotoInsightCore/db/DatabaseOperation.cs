namespace PhotoInsightCore.db
{
    public enum DatabaseOperation
    {
        Update,
        Cleanup,
        FullUpdate
    }
}
