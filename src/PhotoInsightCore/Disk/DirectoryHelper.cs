using System.IO;
using System.Linq;
using PhotoInsightCore.db;
using PhotoInsightCore.Extensions;
using PhotoInsightCore.ioc;

namespace PhotoInsightCore.Disk
{
    public static class DirectoryHelper
    {
        /// <summary>Names the included network shares that cannot be reached; true when there are none.</summary>
        public static bool TryInitAccess(out string[] invalids)
        {
            invalids = IocMapping.Instance.Container.GetInstance<DatabaseLoader>()
                                 .GetIncludedFolders()
                                 .Where(f => f.IsNetworkShare() && !Directory.Exists(f))
                                 .ToArray();
            return invalids.Length == 0;
        }
    }
}
