using System;
using System.IO;
using System.Linq;
using System.Timers;
using PhotoInsightCore.db;
using PhotoInsightCore.Extensions;

namespace PhotoInsightCore.Disk
{
    /// <summary>Every NetworkShareReindexPeriod seconds, reindexes the included shares that can be reached.</summary>
    public class EverythingDiskManagement : IEverythingDiskManagement
    {
        private readonly DatabaseLoader databaseLoader;
        private readonly Timer timer;

        public EverythingDiskManagement(DatabaseLoader databaseLoader)
        {
            this.databaseLoader = databaseLoader;
            timer = new Timer(Properties.Settings.Default.NetworkShareReindexPeriod * 1000.0) {AutoReset = true};
            timer.Elapsed += (sender, args) => Reindex();
            timer.Start();
        }

        public event Action<string> NetworkShareReindexed;

        private void Reindex()
        {
            foreach (string folder in databaseLoader.GetIncludedFolders().Where(f => f.IsNetworkShare() && Directory.Exists(f)))
                NetworkShareReindexed?.Invoke(folder);
        }
    }
}
