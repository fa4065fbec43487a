using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using PhotoInsight.Metadata.Interfaces;
using PhotoInsightCore.Disk;
using PhotoInsightCore.Extensions;

namespace PhotoInsightCore.db
{
    /// <summary>One update runs at a time; the others wait for it.</summary>
    public class Database : IDatabase
    {
        private readonly object updateLock = new object();
        private readonly DatabaseLoader databaseLoader;
        private readonly IMetadataReader metadataReader;
        private readonly IExifToolReader exifToolReader;
        private volatile bool isUpdating;

        public Database(DatabaseLoader databaseLoader,
                        IRemovableDiskDetector removableDiskDetector,
                        IMetadataReader metadataReader,
                        IExifToolReader exifToolReader)
        {
            this.databaseLoader = databaseLoader;
            this.metadataReader = metadataReader;
            this.exifToolReader = exifToolReader;
            removableDiskDetector.DiskInserted += rootPath => Update(DatabaseOperation.Update);
        }

        public bool IsUpdating => isUpdating;

        /// <summary>
        /// Update adds the new images below each included folder that exists and deletes the rows of
        /// its files that are gone; Cleanup deletes the rows below no included folder or below an
        /// excluded one; FullUpdate does both, then reads the flagged rows' shot dates again.
        /// </summary>
        public void Update(DatabaseOperation operation)
        {
            lock (updateLock)
            {
                isUpdating = true;
                try
                {
                    List<string> included = databaseLoader.GetIncludedFolders();
                    List<string> excluded = databaseLoader.GetExcludedFolders();
                    using (SqliteConnection connection = databaseLoader.Open())
                    {
                        if (operation != DatabaseOperation.Update)
                            Cleanup(connection, included, excluded);
                        if (operation != DatabaseOperation.Cleanup)
                            AddAndRemoveImages(connection, included, excluded);
                        if (operation == DatabaseOperation.FullUpdate)
                            ReadFlaggedShotDates(connection);
                    }
                }
                finally
                {
                    isUpdating = false;
                }
            }
        }

        public void Update(string includedFolder)
        {
            using (SqliteConnection connection = databaseLoader.Open())
            {
                foreach (string path in DatabaseLoader.ReadPaths(connection, "SELECT Path FROM Image").Where(p => p.IsBelow(includedFolder)))
                    Execute(connection, "UPDATE Image SET FullUpdate = 1 WHERE Path = $path", path);
            }
            Update(DatabaseOperation.FullUpdate);
        }

        public void ScheduleFullUpdate()
        {
            using (SqliteConnection connection = databaseLoader.Open())
            {
                Execute(connection, "UPDATE Image SET FullUpdate = 1", null);
            }
        }

        private static void Cleanup(SqliteConnection connection, List<string> included, List<string> excluded)
        {
            foreach (string path in DatabaseLoader.ReadPaths(connection, "SELECT Path FROM Image"))
            {
                if (!included.Any(path.IsBelow) || excluded.Any(path.IsBelow))
                    Execute(connection, "DELETE FROM Image WHERE Path = $path", path);
            }
        }

        /// <summary>A folder that does not exist (unplugged disk, unreachable share) keeps its rows.</summary>
        private void AddAndRemoveImages(SqliteConnection connection, List<string> included, List<string> excluded)
        {
            var known = new HashSet<string>(DatabaseLoader.ReadPaths(connection, "SELECT Path FROM Image"));
            foreach (string folder in included.Where(Directory.Exists))
            {
                foreach (string path in known.Where(p => p.IsBelow(folder) && !File.Exists(p)).ToList())
                {
                    Execute(connection, "DELETE FROM Image WHERE Path = $path", path);
                    known.Remove(path);
                }
                foreach (string path in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                {
                    if (path.IsImage() && !excluded.Any(path.IsBelow) && known.Add(path))
                        Execute(connection, "INSERT INTO Image(Path, ShotDate) VALUES($path, $shotDate)", path, ReadShotDate(path));
                }
            }
        }

        /// <summary>A flagged file that cannot be reached now keeps its flag until it can.</summary>
        private void ReadFlaggedShotDates(SqliteConnection connection)
        {
            foreach (string path in DatabaseLoader.ReadPaths(connection, "SELECT Path FROM Image WHERE FullUpdate = 1").Where(File.Exists))
                Execute(connection, "UPDATE Image SET ShotDate = $shotDate, FullUpdate = 0 WHERE Path = $path", path, ReadShotDate(path));
        }

        private string ReadShotDate(string path)
        {
            DateTime? shotDate = metadataReader.GetShotDate(path) ?? exifToolReader.GetShotDate(path);
            return shotDate?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static void Execute(SqliteConnection connection, string text, string path, string shotDate = null)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = text;
                command.Parameters.AddWithValue("$path", (object) path ?? DBNull.Value);
                command.Parameters.AddWithValue("$shotDate", (object) shotDate ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
        }
    }
}
