using System;

namespace PhotoInsight.Metadata.Interfaces
{
    public interface IMetadataReader
    {
        DateTime? GetShotDate(string path);
    }
}
