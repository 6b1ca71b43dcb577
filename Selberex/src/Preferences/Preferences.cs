/*
 * Wraps the application settings store behind IPreferences as one shared instance. Most getters
 * read Settings.Default directly. Most setters write the value and then call SavePreferences,
 * which persists the settings and reports a ConfigurationException as an ErrorMessage on the
 * default messenger instead of throwing. A few properties also raise PropertyChanged for bindings.
 * The class also derives paths for the daemon's data, pid and log files, the local backend URL
 * from the listening port, and the UI language. It keeps a most-recently-used ordering of sidebar
 * item types, stored as a comma-separated string.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using Selberex.Messages;
using Selberex.Properties;
using Selberex.Resources;
using GalaSoft.MvvmLight.Messaging;
using System.Linq;

namespace Selberex.Preferences
{
    public class Preferences : IPreferences, INotifyPropertyChanged
    {
        /// <summary>
        /// The one instance of the Preferences class that is used all over the application.
        /// </summary>
        public static IPreferences Instance
        {
            get
            {
                // Backed by a static readonly field initialized with the class, so every caller
                // gets the same object.
                return _instance;
            }
        }

        /// <summary>
        /// The  full path of the directory where daemon log- and bak-files are stored.
        /// </summary>
        public string DaemonDataDirectory
        {
                // A folder named after the DaemonName setting inside the user's application data
                // folder; the pid and log file paths are built on it.
                get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Properties.Settings.Default.DaemonName); }
        }

        #region Authentication

        public bool IsAuthenticated
        {
            // Authentication is inferred only from a stored user name; the access token is not
            // consulted.
            get { return !string.IsNullOrEmpty(Properties.Settings.Default.AuthenticatedUsername); }
        }

        public virtual string AccessToken
        {
            get { return Properties.Settings.Default.AccessToken; }
            set
            {
                Properties.Settings.Default.AccessToken = value;
                // Saves on every assignment, even when the value is unchanged.
                Preferences.SavePreferences();
            }
        }

        /// <summary>
        /// A failed save leaves the in-memory setting changed and only broadcasts an error, so the
        /// calling setter returns normally.
        /// </summary>
        private static void SavePreferences()
        {
            try
            {
                Settings.Default.Save();
            }
            catch (ConfigurationException e)
            {
                Messenger.Default.Send(new ErrorMessage(Strings.Preferences_SavePreferences_UnableToSaveSettingsTitle, Strings.Preferences_SavePreferences_UnableToSaveSettingsMessage, e.Message));
            }
        }

        public bool NeedsAccessToken
        {
            // True while no token is stored, including an empty string.
            get { return string.IsNullOrEmpty(Properties.Settings.Default.AccessToken); }
        }

        #endregion

        #region Authentication

        public virtual string AuthenticatedUser
        {
            get { return Properties.Settings.Default.AuthenticatedUsername; }
            set
            {
                // Returning early on an equal value avoids both a redundant PropertyChanged and a
                // save.
                if (Settings.Default.AuthenticatedUsername == value)
                    return;

                Properties.Settings.Default.AuthenticatedUsername = value;
                OnPropertyChanged("AuthenticatedUser");

                SavePreferences();
            }
        }
        #endregion

        #region Daemon

        public Uri BackendBaseUrl
        {
            // Always the loopback address, with ListeningPort as the port, so ChangeListeningPort
            // moves every URL built from this, such as ThumbnailImage.ImagePath.
            get { return new Uri(string.Format("http://127.0.0.1:{0}", ListeningPort)); }
        }

        /// <summary>
        /// Created once when the class initializes, and returned by Instance.
        /// </summary>
        static readonly IPreferences _instance = new Preferences();

        /// <summary>
        /// A fixed en-US culture, independent of the system locale, exposed as
        /// DefaultFormatProvider.
        /// </summary>
        private readonly CultureInfo _cultureInfo = new CultureInfo("en-US");

        public IFormatProvider DefaultFormatProvider
        {
            get { return _cultureInfo; }
        }

        public int ListeningPort
        {
            get { return Properties.Settings.Default.ListeningPort; }
        }

        public bool AlwaysStartWithVLC
        {
            get { return Properties.Settings.Default.AlwaysStartWithVLC; }
            set
            {
                Settings.Default.AlwaysStartWithVLC = value;
                Preferences.SavePreferences();
            }
        }

        public System.Collections.Generic.IList<string> SavedSearches
        {
            // Returns a new list on each read, so editing it changes nothing until it is assigned
            // back; a null stored collection reads as empty.
            get { return Settings.Default.SavedSearches == null ? new System.Collections.Generic.List<string>() : Settings.Default.SavedSearches.Cast<string>().ToList(); }
            set
            {
                // An existing collection is cleared and refilled, so the assigned list replaces
                // the old contents rather than extending them.
                if (Settings.Default.SavedSearches == null)
                {
                    Settings.Default.SavedSearches = new System.Collections.Specialized.StringCollection();
                }
                else
                {
                    Settings.Default.SavedSearches.Clear();
                }
                // value must not be null, since ToArray throws on a null source.
                Settings.Default.SavedSearches.AddRange(value.ToArray());
                Preferences.SavePreferences();
            }
        }

        public string ErrorReportUrl
        {
            get { return Properties.Settings.Default.ErrorReportUrl; }
            set
            {
                Properties.Settings.Default.ErrorReportUrl = value;
                Preferences.SavePreferences();
            } 
        }

        /// <summary>
        /// Retrieve the initial amount of items of a result.
        /// </summary>
        public int InitialLiveSearchResultCount
        {
            get { return Properties.Settings.Default.InitialLiveSearchResultCount; }
        }

        public string AutoUpdateUrl
        {
            get { return Properties.Settings.Default.SparkleUpdateUrl; }
            set
            {
                Properties.Settings.Default.SparkleUpdateUrl = value;
                Preferences.SavePreferences();
            }
        }

        public void ChangeListeningPort()
        {
            // Steps to the next port and wraps past 50000; for example, 50000 becomes 50001, which
            // exceeds the limit and is reset to 43212.
            Properties.Settings.Default.ListeningPort++;
            if (Properties.Settings.Default.ListeningPort > 50000)
                Properties.Settings.Default.ListeningPort = 43212;
            SavePreferences();
            
        }
        

        public string GetTempDirectory
        {
            get
            {
                // A per-product folder under the system temp path; the getter only builds the path
                // and does not create the folder.
                return Path.Combine(Path.GetTempPath(), App.ProductName);
            }
        }

        public int LibraryBadgeCount
        {
            get { return Properties.Settings.Default.LibraryBadgeCount; }
            set
            {
                Properties.Settings.Default.LibraryBadgeCount = value;
                SavePreferences();
            }
        }

        #endregion

        #region Language
        public string SystemLanguage
        {
            get
            {
                string language = "en";
                // Checks the installed OS UI culture, not the current thread's; only the prefixes
                // de, fr and es are recognized, and any other culture, such as nl-NL, gives en.
                if (CultureInfo.InstalledUICulture.Name.StartsWith("de"))
                {
                    language = "de";
                }
                else if (CultureInfo.InstalledUICulture.Name.StartsWith("fr"))
                {
                    language = "fr";
                }
                else if (CultureInfo.InstalledUICulture.Name.StartsWith("es"))
                {
                    language = "es";
                }
                return language;
            }
        }

        public string ContentLanguage
        {
            get { return Properties.Settings.Default.ContentLanguage; }
            set
            {
                Properties.Settings.Default.ContentLanguage = value;
                Preferences.SavePreferences();
            }
        }

        /// <summary>
        /// Returns the language that should be used for the application. This is the system language
        /// except when the user chose something other that in the settings window.
        /// </summary>
        public string Language
        {
            get
            {
                // When a content language has been chosen, that's the language to use
                if (!string.IsNullOrEmpty(ContentLanguage))
                    return ContentLanguage;

                // Otherwise return the system language.
                return SystemLanguage;
            }
        }
        #endregion

        #region Comments

        public bool DidChooseCommentSettings
        {
            // Backed by CommentChoseMode, which in this class only the CommentSubmitAnonymously
            // setter sets, always to true.
            get { return Properties.Settings.Default.CommentChoseMode; }
        }

        public bool CommentSubmitAnonymously
        {
            get { return Properties.Settings.Default.CommentSubmitAnonymously; }
            set
            {
                Properties.Settings.Default.CommentSubmitAnonymously = value;
                // Setting anonymity either way records that the user has made a choice.
                Properties.Settings.Default.CommentChoseMode = true;
                OnPropertyChanged("CommentSubmitAnonymously");
                Preferences.SavePreferences();
            }
        }

        public string CommentNickname
        {
            get { return Properties.Settings.Default.CommentNickname; }
            set
            {
                Properties.Settings.Default.CommentNickname = value;
                OnPropertyChanged("CommentNickname");
                Preferences.SavePreferences();
            }
        }

        #endregion

        #region File locations
        public string DaemonPidFile
        {
            // For example, a DaemonName of x gives x.pid inside DaemonDataDirectory; DaemonLogFile
            // below follows the same pattern with .log.
            get { return Path.Combine(DaemonDataDirectory, string.Format("{0}.pid", Properties.Settings.Default.DaemonName)); }
        }

        public string DaemonLogFile
        {
            get { return Path.Combine(DaemonDataDirectory, string.Format("{0}.log", Properties.Settings.Default.DaemonName)); }
        }
        #endregion

        #region Paging

        public int InitialResultsCount
        {
            get { return Properties.Settings.Default.InitialResultsCount; }
        }

        public int ResultsCount
        {
            get { return Properties.Settings.Default.ResultsCount; }
        }

        public int PictureMaxRow
        {
            get { return Properties.Settings.Default.PictureMaxRow; }
        }

        public int AllResultsCount
        {
            get { return Properties.Settings.Default.AllResultsCount; }
        }

        public int RowHeight
        {
            get { return Settings.Default.RowHeight; }
            set
            {
                Settings.Default.RowHeight = value;
                // Calls Save directly instead of SavePreferences, so a ConfigurationException
                // reaches the caller, and the change event fires only after a successful save.
                Settings.Default.Save();
                OnPropertyChanged("RowHeight");
            }
        }

        #endregion

        #region Speed limit

        public bool HasCustomSpeedLimit
        {
            // Zero or a negative value means no custom limit.
            get { return Properties.Settings.Default.CustomSpeedLimit > 0; }
        }

        public int CustomSpeedLimit
        {
            get { return Properties.Settings.Default.CustomSpeedLimit; }
            set
            {
                Properties.Settings.Default.CustomSpeedLimit = value;
                Preferences.SavePreferences();
            }
        }
        #endregion

        #region Startup count
        public int LaunchCount
        {
            get
            {
                return Properties.Settings.Default.LaunchCount;
            }
        }

        /// <summary>
        /// Count the amount of times the application has been launched since installation.
        /// </summary>
        public void ApplicationLaunched()
        {
            // Each call adds one and saves, so the count is right only if this is called once per
            // launch.
            Properties.Settings.Default.LaunchCount += 1;
            Preferences.SavePreferences();
        }
        #endregion

        #region Simple preferences

        /// <summary>
        /// Indicates that a user has ever opened the settings window. This is
        /// for example used during the introduction on the main screen. When
        /// someone has never opened a settings window, he's still new to the
        /// application.
        /// </summary>
        public bool EverOpenedSettingsWindow
        {
            get { return Properties.Settings.Default.EverOpenedSettingsWindow; }
        }

        public void OpenedSettingsWindow()
        {
            // A one-way flag; no member of this class sets it back to false.
            Properties.Settings.Default.EverOpenedSettingsWindow = true;
            Preferences.SavePreferences();
        }

        public bool ShowedLibraryHintWindow
        {
            get { return Properties.Settings.Default.ShowedLibraryHint; }
            set
            {
                Properties.Settings.Default.ShowedLibraryHint = value;
                Preferences.SavePreferences();
            }
        }
        #endregion

        #region Sidebar

        /// <summary>
        /// Called when a sidebar item is clicked. Moves its type to the front of the sorting priorities.
        /// </summary>
        public void SidebarSelected(object sidebarObject)
        {
            // Priorities are keyed by full type name, such as Selberex.Panes.ThumbnailImage, so
            // they order types, not individual objects.
            string typeName = sidebarObject.GetType().ToString();

            var priorities = Properties.Settings.Default.SidebarPriorities.Split(',').ToList();
            // Remove drops only the first occurrence before the name is put at the front; for
            // example, A,B,C with B selected becomes B,A,C, and an unknown type is simply
            // prepended.
            priorities.Remove(typeName);
            priorities.Insert(0, typeName);
            Properties.Settings.Default.SidebarPriorities = string.Join(",", priorities);
            Preferences.SavePreferences();
        }

        /// <summary>
        /// Retrieves the default sidebar object based on internal sorting priorities.
        /// </summary>
        public object GetNextSidebarObject(System.Collections.Generic.IEnumerable<object> sidebarObjects)
        {
            // Walks the priorities front to back and returns the first match; for example,
            // priorities B,A with objects of types A and B return the B object. Objects whose type
            // is not listed are never returned, and null results when nothing matches.
            System.Collections.Generic.IList<string> priorities = Properties.Settings.Default.SidebarPriorities.Split(',');
            foreach (string priority in priorities)
            {
                // Among several objects of the same type, the earliest in the input order wins.
                object nextObject = sidebarObjects.FirstOrDefault(x => x.GetType().ToString() == priority);
                if (nextObject != null)
                    return nextObject;
            }

            return null;
        }
        #endregion

        #region Dialogs
        public bool ShowDialogIfPasswordRequired()
        {
            return Properties.Settings.Default.ShowDialogIfPasswordRequired;
        }

        public void DisableShowDialogIfPasswordRequired()
        {
            // Turning the dialog flag off or on (see EnableShowDialogIfPasswordRequired) is saved
            // immediately.
            Properties.Settings.Default.ShowDialogIfPasswordRequired = false;
            Preferences.SavePreferences();
        }

        public bool ContinueDownloadingIfPasswordRequired()
        {
            return Properties.Settings.Default.ContinueDownloadingIfPasswordRequired;
        }

        public void SetContinueDownloadingIfPasswordRequires(bool continueDownloading)
        {
            // Stores the flag read by ContinueDownloadingIfPasswordRequired and saves it.
            Properties.Settings.Default.ContinueDownloadingIfPasswordRequired = continueDownloading;
            Preferences.SavePreferences();
        }

        public void EnableShowDialogIfPasswordRequired()
        {
            Properties.Settings.Default.ShowDialogIfPasswordRequired = true;
            Preferences.SavePreferences();
        }
        #endregion

        #region SuperCC
        public bool IsSuperCCSpecialEnabled()
        {
            return Properties.Settings.Default.SuperCCSpecialEnabled;
        }

        public void SetSuperCCSpecialEnabled(bool enabled)
        {
            // Stores the flag read by IsSuperCCSpecialEnabled and saves it.
            Properties.Settings.Default.SuperCCSpecialEnabled = enabled;
            Preferences.SavePreferences();
        }
        #endregion

        #region Daemon

        public long BrowseMaxRows
        {
            get { return Properties.Settings.Default.BrowseMaxRows; }
        }
        #endregion

        #region Event raising

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps a handler removed after the null check from causing a null
            // dereference.
            var h = PropertyChanged;
            if (h != null)
                h(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
