using System.Collections.Generic;
using Newtonsoft.Json;

namespace PhotoInsightCore.Servers
{
    /// <summary>A change of the folders or of the update period, made in the desktop program.</summary>
    public class Settings
    {
        public enum Operation
        {
            UpdatePeriodEnabled,
            UpdatePeriodDisabled,
            IncludedFolderAdded,
            IncludedFolderConfigChange,
            IncludedFolderDeleted,
            ExcludedFolderDeleted,
            IncludedFolderRenamed,
            FullUpdateRequested,
            ExcludedFolderAdded,
            ExcludedFolderChanged,
            IncludedFolderFullUpdate,
            ShareIsInaccessible
        }

        [JsonProperty(Required = Required.Always)]
        public Operation Op { get; set; }

        public List<string> IncludedFolders { get; set; }
    }
}
