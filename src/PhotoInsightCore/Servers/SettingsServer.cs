using System;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using PhotoInsightCore.db;

namespace PhotoInsightCore.Servers
{
    public class SettingsServer : Server, ISettingsServer
    {
        private readonly DatabaseLoader databaseLoader;

        public SettingsServer(DatabaseLoader databaseLoader) : base(31419)
        {
            this.databaseLoader = databaseLoader;
        }

        public event Action<Settings> DatabaseSettingsChanged;

        /// <summary>Empties the folder tables that the desktop program fills.</summary>
        public void ResetSettings()
        {
            using (SqliteConnection connection = databaseLoader.Open())
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM IncludedFolder; DELETE FROM ExcludedFolder;";
                command.ExecuteNonQuery();
            }
        }

        protected override void Serve(NetworkStream stream)
        {
            DatabaseSettingsChanged?.Invoke(ReadMessage<Settings>(stream));
        }
    }
}
