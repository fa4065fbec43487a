using System;
using System.IO;
using System.Linq;

namespace PhotoInsightCore.Extensions
{
    public static class PathExtensions
    {
        private static readonly string[] ImageExtensions = {".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff"};

        public static bool IsImage(this string path)
        {
            return ImageExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
        }

        public static bool IsNetworkShare(this string path)
        {
            return path.StartsWith(@"\\") || path.StartsWith("//");
        }

        /// <summary>True for a path inside folder, at any depth; not for the folder itself.</summary>
        public static bool IsBelow(this string path, string folder)
        {
            string parent = folder.TrimEnd('/', '\\');
            return path.Length > parent.Length + 1 && path.StartsWith(parent, StringComparison.Ordinal) &&
                   (path[parent.Length] == '/' || path[parent.Length] == '\\');
        }
    }
}
