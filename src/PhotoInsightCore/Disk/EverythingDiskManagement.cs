using System;
using System.IO;
using System.Linq;
using PhotoInsightCore.db;
using PhotoInsightCore.Extensions;

namespace PhotoInsightCore.Disk
{
    /// <summary>Every NetworkShareReindexPeriod seconds, reindexes the included shares that can be reached.</summary>
    public class EverythingDiskManagement : IEverythingDiskManagement
    {
        private readonly DatabaseLoader databaseLoader;
        private readonly Scheduler scheduler;

        public EverythingDiskManagement(DatabaseLoader databaseLoader)
        {
            this.databaseLoader = databaseLoader;
            scheduler = new Scheduler(Reindex, Properties.Settings.Default.NetworkShareReindexPeriod);
            scheduler.Start();
        }

        public event Action<string> NetworkShareReindexed;

        private void Reindex()
        {
            foreach (string folder in databaseLoader.GetIncludedFolders().Where(f => f.IsNetworkShare() && Directory.Exists(f)))
                NetworkShareReindexed?.Invoke(folder);
        }
    }
}
