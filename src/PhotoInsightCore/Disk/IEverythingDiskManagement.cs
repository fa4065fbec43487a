using System;

namespace PhotoInsightCore.Disk
{
    public interface IEverythingDiskManagement
    {
        /// <summary>Raised with each included network share that was reached and indexed again.</summary>
        event Action<string> NetworkShareReindexed;
    }
}
