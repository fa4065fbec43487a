using Microsoft.Data.Sqlite;

namespace PhotoInsightCore.db
{
    /// <summary>The desktop program fills the folder tables; the service fills Image.</summary>
    public class DatabaseUpgraderV1 : IDatabaseUpgrader
    {
        public int Version => 1;

        public void Upgrade(SqliteConnection connection)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "CREATE TABLE IncludedFolder(Path TEXT PRIMARY KEY);" +
                                      "CREATE TABLE ExcludedFolder(Path TEXT PRIMARY KEY);" +
                                      "CREATE TABLE Image(Path TEXT PRIMARY KEY, ShotDate TEXT, FullUpdate INTEGER NOT NULL DEFAULT 0);";
                command.ExecuteNonQuery();
            }
        }
    }
}
