using System;

namespace PhotoInsightCore.Disk
{
    public interface IEverythingDiskManagement
    {
        event Action<string> NetworkShareReindexed;
    }
}
