using Microsoft.Data.Sqlite;

namespace PhotoInsightCore.db
{
    public static class DatabaseValidator
    {
        /// <summary>Upgrades the database, then checks its integrity.</summary>
        public static bool IsValid(DatabaseLoader loader)
        {
            loader.Upgrade();
            using (SqliteConnection connection = loader.Open())
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA integrity_check";
                return (string) command.ExecuteScalar() == "ok";
            }
        }
    }
}
