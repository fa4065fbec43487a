/*
 * Contract for one versioned schema step run on an open SQLite connection.
 */
using Microsoft.Data.Sqlite;

namespace PhotoInsightCore.db
{
    public interface IDatabaseUpgrader
    {
        int Version { get; }

        void Upgrade(SqliteConnection connection);
    }
}
