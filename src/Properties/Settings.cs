using System.Configuration;

namespace Evvinor.Plugin.DeviceCommonLib.Properties
{
    /// <summary>
    /// The library's user settings: the "do not ask later" choices of the delete confirmations and
    /// the PC folder each media type was last saved to.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized serializes access to this shared instance across threads, and every caller
        /// reaches this one object through Default.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// User-scoped: each Windows user keeps separate values, and changes stay in memory until
        /// Save is called.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DoNotAskLater
        {
            // The key string must equal the property name, since an unknown key makes the indexer
            // throw SettingsPropertyNotFoundException.
            get { return (bool)this["DoNotAskLater"]; }
            set { this["DoNotAskLater"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DoNotAskLaterPlayList
        {
            get { return (bool)this["DoNotAskLaterPlayList"]; }
            set { this["DoNotAskLaterPlayList"] = value; }
        }

        /// <summary>
        /// This stays empty until a folder is first stored, so callers get an empty string, not
        /// null.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RecentSaveDirectoryMusic
        {
            get { return (string)this["RecentSaveDirectoryMusic"]; }
            set { this["RecentSaveDirectoryMusic"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RecentSaveDirectoryPhoto
        {
            get { return (string)this["RecentSaveDirectoryPhoto"]; }
            set { this["RecentSaveDirectoryPhoto"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RecentSaveDirectoryVideo
        {
            get { return (string)this["RecentSaveDirectoryVideo"]; }
            set { this["RecentSaveDirectoryVideo"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RecentSaveDirectoryEbook
        {
            get { return (string)this["RecentSaveDirectoryEbook"]; }
            set { this["RecentSaveDirectoryEbook"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RecentSaveDirectoryRingtone
        {
            get { return (string)this["RecentSaveDirectoryRingtone"]; }
            set { this["RecentSaveDirectoryRingtone"] = value; }
        }
    }
}
