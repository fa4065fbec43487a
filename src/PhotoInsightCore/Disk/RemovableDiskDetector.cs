using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PhotoInsightCore.Disk
{
    /// <summary>
    /// Polls the drives every 5 s from Start. A ready removable drive that the previous poll did
    /// not see raises DiskInserted; the drives present at Start are the first poll.
    /// </summary>
    public class RemovableDiskDetector : IRemovableDiskDetector
    {
        private readonly Scheduler scheduler;
        private HashSet<string> previous;

        public RemovableDiskDetector()
        {
            scheduler = new Scheduler(Poll, 5);
        }

        public event Action<string> DiskInserted;

        public void Start()
        {
            previous = GetRemovableDrives();
            scheduler.Start();
        }

        private void Poll()
        {
            HashSet<string> current = GetRemovableDrives();
            foreach (string rootPath in current.Except(previous))
                DiskInserted?.Invoke(rootPath);
            previous = current;
        }

        private static HashSet<string> GetRemovableDrives()
        {
            return new HashSet<string>(DriveInfo.GetDrives()
                                                .Where(d => d.DriveType == DriveType.Removable && d.IsReady)
                                                .Select(d => d.RootDirectory.FullName));
        }
    }
}
