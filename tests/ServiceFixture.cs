/*
 * Runs the whole service in-process once for the "Service" test collection. The constructor starts
 * a loopback listener on 31418 that appends each connection's full text to Statuses. It then
 * shortens the update periods, points the program folder at a fresh temp root, and starts Daemon
 * on a background thread. It blocks until the EndValidateDatabase status arrives. Tests then read
 * and write the database through Sql, which opens connections from the container's DatabaseLoader,
 * and they drive the service with Send and WaitUntil.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;
using PhotoInsight.Common.Helper;
using PhotoInsightCore.ioc;
using PhotoInsightCore.db;
using Xunit;

namespace PhotoInsightService.Tests
{
    /// <summary>
    /// Starts the service once, as --listen does, in a new program folder, with a listener in the
    /// desktop program's place on 31418 and short periods.
    /// </summary>
    public class ServiceFixture
    {
        public readonly List<string> Statuses = new List<string>();
        /// <summary>
        /// A random folder name keeps each run's database and folders apart from earlier runs.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "pis-" + Guid.NewGuid().ToString("N"));

        public ServiceFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 31418);
            // The listener must be up before the daemon starts, or its first status reports would
            // have nowhere to connect.
            listener.Start();
            new Thread(() =>
                       {
                           while (true)
                           {
                               // Each status arrives on its own connection, and ReadToEnd returns
                               // when the sender closes it. Statuses is locked because tests read
                               // it from other threads.
                               using (TcpClient client = listener.AcceptTcpClient())
                                   lock (Statuses)
                                       Statuses.Add(new StreamReader(client.GetStream()).ReadToEnd());
                           }
                       }) {IsBackground = true}.Start();
            Properties.Settings.Default["UpdatePeriod"] = 1;
            Properties.Settings.Default.IsFirstTime = true;
            PhotoInsightCore.Properties.Settings.Default["NetworkShareReindexPeriod"] = 1;
            // This must happen before the daemon starts, so that the service's files are created
            // under root.
            FolderHelper.OverrideProgramPath(root);
            new Thread(() => new PhotoInsightService().Daemon()) {IsBackground = true}.Start();
            // Sixty seconds covers container start, upgrade and validation. If the final status
            // never arrives, WaitUntil's assert fails the fixture and every test in the
            // collection.
            WaitUntil(() =>
                      {
                          lock (Statuses)
                              return Statuses.Contains("{\"Op\":\"EndValidateDatabase\"}");
                      }, 60);
        }

        /// <summary>A new folder holding the given test images.</summary>
        public string NewFolder(params string[] images)
        {
            string folder = Path.Combine(root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string image in images)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", image), Path.Combine(folder, image));
            return folder;
        }

        /// <summary>Runs text with values bound to $0, $1, …; returns the first column of the first row.</summary>
        public object Sql(string text, params object[] values)
        {
            // Each call opens and disposes its own connection, so no test holds one open while the
            // service writes.
            using (SqliteConnection connection = IocMapping.Instance.Container.GetInstance<DatabaseLoader>().Open())
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = text;
                // Values bind by position: for Sql("… WHERE Path = $0", p), p becomes $0.
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("$" + i, values[i]);
                // ExecuteScalar returns null when there is no row, and SQLite integers come back
                // as long, hence the 3L literals and (long) casts in the tests.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Each message uses one connection. Disposing the writer flushes it and closes the stream,
        /// which marks where the message ends.
        /// </summary>
        public static void Send(int port, string message)
        {
            using (var client = new TcpClient("127.0.0.1", port))
            using (var writer = new StreamWriter(client.GetStream()))
                writer.Write(message);
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Polls every 100 ms. The condition is checked once more after the deadline, so the
            // assert reports the final state.
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(100);
            Assert.True(condition());
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
