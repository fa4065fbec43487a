/*
 * Checks two parts of the service on the shared fixture. A DatabaseLoader built from fake
 * upgraders given out of order must run only the versions the database lacks, in ascending order
 * and once. A Scheduler must stop calling back after Stop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;
using PhotoInsightCore;
using PhotoInsightCore.db;
using Xunit;

namespace PhotoInsightService.Tests
{
    [Collection("Service")]
    public class RuleTests
    {
        private readonly ServiceFixture service;

        public RuleTests(ServiceFixture service)
        {
            this.service = service;
        }

        private class Upgrader : IDatabaseUpgrader
        {
            public List<int> Runs;

            public int Version { get; set; }

            public void Upgrade(SqliteConnection connection) => Runs.Add(Version);
        }

        [Fact]
        public void UpgradeRunsOnlyNewerVersionsInOrderOnce()
        {
            var runs = new List<int>();
            var loader = new DatabaseLoader(new[] {3, 1, 2}.Select(v => new Upgrader {Version = v, Runs = runs}));
            int started = 0;
            loader.UpgradeStarted += () => started++;

            loader.Upgrade();
            // The second call finds version 3 already applied, so it must neither run an upgrader
            // nor raise UpgradeStarted again.
            loader.Upgrade();

            Assert.Equal(new[] {2, 3}, runs);
            Assert.Equal(1, started);
            Assert.Equal(3L, service.Sql("PRAGMA user_version"));
        }

        [Fact]
        public void SchedulerCallsBackOnlyWhileStarted()
        {
            int calls = 0;
            using (var scheduler = new Scheduler(() => Interlocked.Increment(ref calls), 1))
            {
                scheduler.Start();
                ServiceFixture.WaitUntil(() => calls > 0, 5);
                scheduler.Stop();
                // The short pause lets a callback already in progress finish before counting; the
                // longer wait must then see no new calls.
                Thread.Sleep(200);
                int stopped = calls;
                Thread.Sleep(1500);
                Assert.False(scheduler.IsStarted);
                Assert.Equal(stopped, calls);
            }
        }
    }
}
