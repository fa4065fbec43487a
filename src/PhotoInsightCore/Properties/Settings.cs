using System.Configuration;

namespace PhotoInsightCore.Properties {
    
    
    internal sealed partial class Settings : ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings() {
            // Mono saves a user-scoped setting that still has its default value as empty; set
            // values are saved as they are.
            SettingsSaving += (sender, e) => DatabaseName = DatabaseName;
        }
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("PhotoInsight.db")]
        public string DatabaseName {
            get {
                return ((string)(this["DatabaseName"]));
            }
            set {
                this["DatabaseName"] = value;
            }
        }
        
        [ApplicationScopedSettingAttribute()]
        [DefaultSettingValueAttribute("3600")]
        public int NetworkShareReindexPeriod {
            get {
                return ((int)(this["NetworkShareReindexPeriod"]));
            }
        }
    }
}
