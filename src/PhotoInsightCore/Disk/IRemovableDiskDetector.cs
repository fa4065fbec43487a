using System;

namespace PhotoInsightCore.Disk
{
    public interface IRemovableDiskDetector
    {
        /// <summary>Raised with the root path of a removable disk that was plugged in.</summary>
        event Action<string> DiskInserted;

        void Start();
    }
}
