using System;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using PhotoInsight.Metadata.Interfaces;

namespace PhotoInsight.Metadata
{
    /// <summary>Reads the EXIF DateTimeOriginal; null when it is absent or the file is unreadable.</summary>
    public class MetadataReader : IMetadataReader
    {
        public DateTime? GetShotDate(string path)
        {
            try
            {
                ExifSubIfdDirectory exif = ImageMetadataReader.ReadMetadata(path).OfType<ExifSubIfdDirectory>().FirstOrDefault();
                if (exif != null && exif.TryGetDateTime(ExifDirectoryBase.TagDateTimeOriginal, out DateTime shotDate))
                    return shotDate;
            }
            catch (Exception e) when (e is ImageProcessingException || e is IOException)
            {
            }
            return null;
        }
    }
}
