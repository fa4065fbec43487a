using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using PhotoInsight.Common.Helper;

namespace PhotoInsightCore.db
{
    public class DatabaseLoader
    {
        private readonly IEnumerable<IDatabaseUpgrader> upgraders;

        public DatabaseLoader(IEnumerable<IDatabaseUpgrader> upgraders)
        {
            this.upgraders = upgraders;
        }

        /// <summary>Raised once before the first upgrader that runs.</summary>
        public event Action UpgradeStarted;

        public string GetPath()
        {
            return FolderHelper.GetDatabasePath(Properties.Settings.Default.DatabaseName);
        }

        public SqliteConnection Open()
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder {DataSource = GetPath()}.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>Runs, in version order, each upgrader above PRAGMA user_version.</summary>
        public void Upgrade()
        {
            using (SqliteConnection connection = Open())
            {
                long current = (long) Execute(connection, "PRAGMA user_version").ExecuteScalar();
                bool started = false;
                foreach (IDatabaseUpgrader upgrader in upgraders.Where(u => u.Version > current).OrderBy(u => u.Version))
                {
                    if (!started)
                        UpgradeStarted?.Invoke();
                    started = true;
                    upgrader.Upgrade(connection);
                    // PRAGMA takes no parameters; the version is the upgrader's own number.
                    Execute(connection, $"PRAGMA user_version = {upgrader.Version}").ExecuteNonQuery();
                }
            }
        }

        public List<string> GetIncludedFolders()
        {
            return GetPaths("SELECT Path FROM IncludedFolder");
        }

        public List<string> GetExcludedFolders()
        {
            return GetPaths("SELECT Path FROM ExcludedFolder");
        }

        private List<string> GetPaths(string query)
        {
            using (SqliteConnection connection = Open())
            {
                return ReadPaths(connection, query);
            }
        }

        /// <summary>The first column of each row that query returns.</summary>
        internal static List<string> ReadPaths(SqliteConnection connection, string query)
        {
            var paths = new List<string>();
            using (SqliteDataReader reader = Execute(connection, query).ExecuteReader())
            {
                while (reader.Read())
                    paths.Add(reader.GetString(0));
            }
            return paths;
        }

        private static SqliteCommand Execute(SqliteConnection connection, string text)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = text;
            return command;
        }
    }
}
