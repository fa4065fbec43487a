using System;

namespace PhotoInsightCore.Disk
{
    public interface IRemovableDiskDetector
    {
        event Action<string> DiskInserted;

        void Start();
    }
}
