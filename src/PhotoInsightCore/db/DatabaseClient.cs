namespace PhotoInsightCore.db
{
    public class DatabaseClient : IDatabase
    {
        private readonly Database database;

        public DatabaseClient(Database database)
        {
            this.database = database;
        }

        public bool IsUpdating => database.IsUpdating;

        public void Update(DatabaseOperation operation)
        {
            database.Update(operation);
        }

        public void Update(string includedFolder)
        {
            database.Update(includedFolder);
        }

        public void ScheduleFullUpdate()
        {
            database.ScheduleFullUpdate();
        }
    }
}
