/*
 * Gives typed access to the application's settings through ApplicationSettingsBase. Each property
 * reads and writes the indexer under its own name and casts to its declared type, so the string
 * key, the property name and the type must agree. User-scoped settings have setters and start from
 * the string in their DefaultSettingValue attribute, converted to the property type.
 * Application-scoped ones have no setter and are read-only at run time. Values assigned through a
 * setter stay in memory until Save is called on the instance.
 */
namespace Selberex.Properties {
    /// <summary>
    /// The application's stored settings. Values the program writes are per user; the others are
    /// fixed defaults of the application.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        /// <summary>
        /// The one shared instance, wrapped by Synchronized so that access to its values from
        /// several threads is serialized.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings) Synchronized(new Settings());

        public static Settings Default {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Defaults to true. Bool defaults are given as the strings "True" and "False" and
        /// converted on first read.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool UpdateSettings {
            get { return (bool) this["UpdateSettings"]; }
            set { this["UpdateSettings"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string MainWindowPlacement {
            get { return (string) this["MainWindowPlacement"]; }
            set { this["MainWindowPlacement"] = value; }
        }

        /// <summary>
        /// Application-scoped, so there is no setter and the value comes only from the default or
        /// the application's configuration file.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("SelberexDaemon")]
        public string DaemonName {
            get { return (string) this["DaemonName"]; }
        }

        /// <summary>
        /// Defaults to 43212; being user-scoped, each user can hold a different port.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("43212")]
        public int ListeningPort {
            get { return (int) this["ListeningPort"]; }
            set { this["ListeningPort"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string AccessToken {
            get { return (string) this["AccessToken"]; }
            set { this["AccessToken"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string AuthenticatedUsername {
            get { return (string) this["AuthenticatedUsername"]; }
            set { this["AuthenticatedUsername"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool AlwaysStartWithVLC {
            get { return (bool) this["AlwaysStartWithVLC"]; }
            set { this["AlwaysStartWithVLC"] = value; }
        }

        /// <summary>
        /// The only setting here without a DefaultSettingValue attribute, so its starting value is
        /// not supplied by this class.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public global::System.Collections.Specialized.StringCollection SavedSearches {
            get { return (global::System.Collections.Specialized.StringCollection) this["SavedSearches"]; }
            set { this["SavedSearches"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ErrorReportUrl {
            get { return (string) this["ErrorReportUrl"]; }
            set { this["ErrorReportUrl"] = value; }
        }

        /// <summary>
        /// InitialLiveSearchResultCount, InitialResultsCount and ResultsCount all default to 50 but
        /// are separate keys. Changing one in the configuration leaves the others at 50.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("50")]
        public int InitialLiveSearchResultCount {
            get { return (int) this["InitialLiveSearchResultCount"]; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string SparkleUpdateUrl {
            get { return (string) this["SparkleUpdateUrl"]; }
            set { this["SparkleUpdateUrl"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int LibraryBadgeCount {
            get { return (int) this["LibraryBadgeCount"]; }
            set { this["LibraryBadgeCount"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ContentLanguage {
            get { return (string) this["ContentLanguage"]; }
            set { this["ContentLanguage"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool CommentChoseMode {
            get { return (bool) this["CommentChoseMode"]; }
            set { this["CommentChoseMode"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool CommentSubmitAnonymously {
            get { return (bool) this["CommentSubmitAnonymously"]; }
            set { this["CommentSubmitAnonymously"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string CommentNickname {
            get { return (string) this["CommentNickname"]; }
            set { this["CommentNickname"] = value; }
        }

        /// <summary>
        /// Application-scoped like the counts around it: no setter, default 50.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("50")]
        public int InitialResultsCount {
            get { return (int) this["InitialResultsCount"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("50")]
        public int ResultsCount {
            get { return (int) this["ResultsCount"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("24")]
        public int PictureMaxRow {
            get { return (int) this["PictureMaxRow"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("1000")]
        public int AllResultsCount {
            get { return (int) this["AllResultsCount"]; }
        }

        /// <summary>
        /// Shares the default 24 with PictureMaxRow but, unlike it, is user-scoped and can be set
        /// at run time.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("24")]
        public int RowHeight {
            get { return (int) this["RowHeight"]; }
            set { this["RowHeight"] = value; }
        }

        /// <summary>
        /// Starts at 0 for every user until a value is written.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int CustomSpeedLimit {
            get { return (int) this["CustomSpeedLimit"]; }
            set { this["CustomSpeedLimit"] = value; }
        }

        /// <summary>
        /// Starts at 0 and changes only when a caller assigns it.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int LaunchCount {
            get { return (int) this["LaunchCount"]; }
            set { this["LaunchCount"] = value; }
        }

        /// <summary>
        /// Starts false, like ShowedLibraryHint below, and changes only when a caller assigns it.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool EverOpenedSettingsWindow {
            get { return (bool) this["EverOpenedSettingsWindow"]; }
            set { this["EverOpenedSettingsWindow"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ShowedLibraryHint {
            get { return (bool) this["ShowedLibraryHint"]; }
            set { this["ShowedLibraryHint"] = value; }
        }

        /// <summary>
        /// The default is one comma-separated string of three fully qualified type names, stored as
        /// a single value; splitting it is left to the reader.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Selberex.Sidebar.FilegroupDetailsSidebarPage,Selberex.Sidebar.CommentsSidebarPage,Selberex.Sidebar.MessageSidebarPage")]
        public string SidebarPriorities {
            get { return (string) this["SidebarPriorities"]; }
            set { this["SidebarPriorities"] = value; }
        }

        /// <summary>
        /// ShowDialogIfPasswordRequired starts true, while ContinueDownloadingIfPasswordRequired
        /// below starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool ShowDialogIfPasswordRequired {
            get { return (bool) this["ShowDialogIfPasswordRequired"]; }
            set { this["ShowDialogIfPasswordRequired"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ContinueDownloadingIfPasswordRequired {
            get { return (bool) this["ContinueDownloadingIfPasswordRequired"]; }
            set { this["ContinueDownloadingIfPasswordRequired"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool SuperCCSpecialEnabled {
            get { return (bool) this["SuperCCSpecialEnabled"]; }
            set { this["SuperCCSpecialEnabled"] = value; }
        }

        /// <summary>
        /// Declared long, unlike the int counts above, so the default "50" is converted to a long.
        /// The cast here must therefore be to long, since unboxing the stored long as int would
        /// throw.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("50")]
        public long BrowseMaxRows {
            get { return (long) this["BrowseMaxRows"]; }
        }
    }
}
