/*
 * Integration tests against the running service from ServiceFixture. They create folders and write
 * IncludedFolder and ExcludedFolder rows directly in SQLite. They send JSON operations to ports
 * 31419 and 31420, then poll the Image table until the expected rows or shot dates appear. All
 * tests share one service and one database, so each works in its own fresh folders and checks only
 * its own paths.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using PhotoInsightCore.Disk;
using Xunit;
using static PhotoInsightService.Tests.ServiceFixture;

namespace PhotoInsightService.Tests
{
    /// <summary>The service's jobs, driven as the desktop program does: ports and database file.</summary>
    [Collection("Service")]
    public class ServiceTests
    {
        private const string ExifDate = "2019-05-04 13:14:15";
        private readonly ServiceFixture service;

        public ServiceTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// The "as string" cast yields null when the path has no row.
        /// </summary>
        private string ShotDate(string path) => service.Sql("SELECT ShotDate FROM Image WHERE Path = $0", path) as string;

        private bool HasRow(string path) => (long) service.Sql("SELECT COUNT(*) FROM Image WHERE Path = $0", path) == 1;

        private string Include(params string[] images)
        {
            string folder = service.NewFolder(images);
            // The row is written directly rather than sent to a port; the one-unit update period
            // set by the fixture picks it up.
            service.Sql("INSERT INTO IncludedFolder(Path) VALUES($0)", folder);
            return folder;
        }

        [Fact]
        public void StartReportsEachStepAndServesTheLastStatus()
        {
            Assert.Equal(new[] {"StartServiceClient", "StartIocContainer", "BeginUpgradeDatabase", "BeginValidateDatabase", "EndValidateDatabase"},
                         service.Statuses.ConvertAll(s => s.Substring(7, s.Length - 9)));
            Assert.Equal(3L, service.Sql("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'"));
            Assert.False(Properties.Settings.Default.IsFirstTime);
            // Port 31421 answers each connection with the most recent status.
            using (var client = new TcpClient("127.0.0.1", 31421))
                Assert.Equal("{\"Op\":\"EndValidateDatabase\"}", new StreamReader(client.GetStream()).ReadToEnd());
        }

        [Fact]
        public void PeriodicUpdateAddsImagesWithShotDatesAndDropsDeletedOnes()
        {
            string exif = Include("exif.jpg", "xmp.jpg") + "/exif.jpg", xmp = exif.Replace("exif.jpg", "xmp.jpg");
            WaitUntil(() => HasRow(exif) && HasRow(xmp));
            Assert.Equal(ExifDate, ShotDate(exif));
            Assert.Equal("2020-06-07 08:09:10", ShotDate(xmp));

            // With periodic updates disabled, the deleted file's row must survive. The 1.5 s pause
            // lets an update already in progress finish before the file goes.
            Send(31419, "{\"Op\":\"UpdatePeriodDisabled\"}");
            Thread.Sleep(1500);
            File.Delete(exif);
            Thread.Sleep(3000);
            Assert.True(HasRow(exif));
            Send(31419, "{\"Op\":\"UpdatePeriodEnabled\"}");
            // Re-enabling the period resumes updates, which must then drop the row.
            WaitUntil(() => !HasRow(exif));
        }

        [Fact]
        public void UpdateSkipsExcludedFoldersAndKeepsRowsOfMissingFolders()
        {
            string folder = Include(), missing = Include("exif.jpg"), excluded = folder + "/ex";
            WaitUntil(() => HasRow(missing + "/exif.jpg"));
            // The included folder is moved away, yet its rows must stay.
            Directory.Move(missing, folder + "/unplugged");
            service.Sql("INSERT INTO ExcludedFolder(Path) VALUES($0)", excluded);
            // The excluded path is registered before its files exist, so no update can index them
            // first.
            Directory.Move(service.NewFolder("exif.jpg"), excluded);
            File.Copy(excluded + "/exif.jpg", folder + "/b.jpg");
            // The appearance of b.jpg proves an update ran after the moves, which gives the two
            // assertions below their meaning.
            WaitUntil(() => HasRow(folder + "/b.jpg"));
            Assert.False(HasRow(excluded + "/exif.jpg"));
            Assert.True(HasRow(missing + "/exif.jpg"));
        }

        [Fact]
        public void SettingsServerLogsBadMessagesAndCleansUp()
        {
            string deleted = Include("exif.jpg"), excluded = Include("exif.jpg");
            WaitUntil(() => HasRow(deleted + "/exif.jpg") && HasRow(excluded + "/exif.jpg"));
            string logFile = AppDomain.CurrentDomain.BaseDirectory + "/logs/PhotoInsightService.log";
            // Only log text written after this offset is checked, because the log file is shared
            // across tests.
            long logged = new FileInfo(logFile).Length;

            // Malformed JSON and an unknown Op must both be logged without stopping the server;
            // the messages sent after them must still take effect.
            Send(31419, "not json");
            Send(31419, "{\"Op\":\"NoSuchOperation\"}");
            service.Sql("DELETE FROM IncludedFolder WHERE Path = $0", deleted);
            Send(31419, "{\"Op\":\"IncludedFolderDeleted\"}");
            WaitUntil(() => !HasRow(deleted + "/exif.jpg"));
            service.Sql("INSERT INTO ExcludedFolder(Path) VALUES($0)", excluded);
            Send(31419, "{\"Op\":\"ExcludedFolderAdded\"}");
            WaitUntil(() => !HasRow(excluded + "/exif.jpg"));

            // The (int) cast assumes the log is smaller than int.MaxValue bytes.
            string log = File.ReadAllText(logFile).Substring((int) logged);
            Assert.Contains("NoSuchOperation", log);
            Assert.Contains("Unexpected character encountered while parsing value: n", log);
        }

        [Fact]
        public void FullUpdatesReadFlaggedShotDatesAgain()
        {
            string one = Include("exif.jpg"), image = one + "/exif.jpg", other = Include("exif.jpg") + "/exif.jpg";
            WaitUntil(() => HasRow(image) && HasRow(other));
            // Both rows are marked stale, so each trigger shows which rows it rereads.
            service.Sql("UPDATE Image SET ShotDate = 'stale' WHERE Path IN ($0, $1)", image, other);

            // A full update limited to one included folder rereads only that folder's images, so
            // the other row keeps 'stale'.
            Send(31419, $"{{\"Op\":\"IncludedFolderFullUpdate\",\"IncludedFolders\":[\"{one}\"]}}");
            WaitUntil(() => ShotDate(image) == ExifDate);
            Assert.Equal("stale", ShotDate(other));
            Send(31419, "{\"Op\":\"FullUpdateRequested\"}");
            WaitUntil(() => ShotDate(other) == ExifDate);
            service.Sql("UPDATE Image SET ShotDate = 'stale' WHERE Path = $0", image);
            // A message on port 31420 must also cause the image to be reread.
            Send(31420, "{\"Op\":\"Registered\"}");
            WaitUntil(() => ShotDate(image) == ExifDate);
            // After the reread, the row's FullUpdate flag must read 0.
            Assert.Equal(0L, service.Sql("SELECT FullUpdate FROM Image WHERE Path = $0", image));
        }

        [Fact]
        public void ReachableSharesAreReindexedAndUnreachableOnesNamed()
        {
            // Prefixing '/' to the temp folder yields a path that starts with '//', the form the
            // cleanup below removes.
            string share = "/" + service.NewFolder("exif.jpg"), image = share + "/exif.jpg";
            service.Sql("INSERT INTO IncludedFolder(Path) VALUES($0), ('//nohost/photos')", share);
            try
            {
                WaitUntil(() => HasRow(image));
                // Setting FullUpdate = 1 flags the row, and the share reindex must then restore
                // the date.
                service.Sql("UPDATE Image SET ShotDate = 'stale', FullUpdate = 1 WHERE Path = $0", image);
                WaitUntil(() => ShotDate(image) == ExifDate);
                // TryInitAccess returns false and lists, in invalids, the included folders it
                // cannot reach.
                Assert.False(DirectoryHelper.TryInitAccess(out string[] invalids));
                Assert.Equal(new[] {"//nohost/photos"}, invalids);
            }
            finally
            {
                // Deleting both '//' rows keeps the unreachable share out of later tests' updates
                // and access checks.
                service.Sql("DELETE FROM IncludedFolder WHERE Path LIKE '//%'");
            }
        }
    }
}
