using System;

namespace PhotoInsight.Metadata.Interfaces
{
    public interface IExifToolReader
    {
        DateTime? GetShotDate(string path);
    }
}
