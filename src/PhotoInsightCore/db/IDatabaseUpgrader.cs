using Microsoft.Data.Sqlite;

namespace PhotoInsightCore.db
{
    /// <summary>Brings the schema from the version below to Version.</summary>
    public interface IDatabaseUpgrader
    {
        int Version { get; }

        void Upgrade(SqliteConnection connection);
    }
}
