/*
 * Contract for database updates and a flag reporting a running update.
 */
namespace PhotoInsightCore.db
{
    public interface IDatabase
    {
        bool IsUpdating { get; }

        void Update(DatabaseOperation operation);

        void Update(string includedFolder);

        void ScheduleFullUpdate();
    }
}
