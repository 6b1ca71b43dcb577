/*
 * Backs the settings window by exposing values from two sources. Some properties read and write
 * the shared Preferences singleton directly. The download directory, verify-and-repair, extract,
 * alternative-port and log-level values are kept in local fields, filled when daemon replies
 * arrive, and sent back as daemon requests. Every daemon call gets a ProtocolConnection from the
 * Ninject kernel and queues a request, with an optional reply callback. The constructor wires up
 * the commands, subscribes to Preferences changes so bound views refresh, queues the initial
 * fetches, and then calls Preferences.OpenedSettingsWindow.
 */
using System.Linq;
using Ninject;

namespace Selberex.Preferences
{
    /// <summary>
    /// Pairs a localized display name with the value stored as the content language preference.
    /// </summary>
    public class LanguageItem
    {
        public LanguageItem(string name, string setting)
        {
            Name = name;
            Setting = setting;
        }

        public string Name { get; private set; }

        public string Setting { get; private set; }

        public bool Equals(LanguageItem other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Compares both fields by value, so two separately built items with the same name and
            // setting are equal. The static object.Equals calls handle null fields.
            return Equals(other.Name, Name) && Equals(other.Setting, Setting);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so an instance of a subclass never equals a
            // LanguageItem.
            if (obj.GetType() != typeof(LanguageItem)) return false;
            return Equals((LanguageItem)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplication wrap on overflow instead of throwing. Multiplying
            // by 397 before the XOR makes the hash depend on which field holds which string.
            unchecked { return (Name.GetHashCode() * 397) ^ Setting.GetHashCode(); }
        }

        public static bool operator ==(LanguageItem left, LanguageItem right)
        {
            // Goes through the static object.Equals, which handles null operands before calling
            // the overridden Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(LanguageItem left, LanguageItem right)
        {
            return !Equals(left, right);
        }
    }

    /// <summary>
    /// ViewModel for the preferences window.
    /// </summary>
    public class SettingsWindowViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Used to get a ProtocolConnection at each daemon call instead of keeping one in a field.
        /// </summary>
        private readonly Ninject.IKernel _kernel;
        private readonly System.Collections.ObjectModel.ObservableCollection<EnvironmentEntry> _environments = new System.Collections.ObjectModel.ObservableCollection<EnvironmentEntry>();
        /// <summary>
        /// These fields hold their default values until the matching daemon reply arrives. Replies
        /// write the fields directly and bypass the property setters, so loading a value never
        /// sends a request back to the daemon.
        /// </summary>
        private string _downloadDirectory;
        private bool _extractSetting;
        private bool _useAlternativePortSetting;
        private bool _verifyAndRepairSetting;
        private bool _debug;
        private EnvironmentEntry _currentEnvironment;

        public SettingsWindowViewModel(Ninject.IKernel kernel)
        {
            _kernel = kernel;
            // Can execute only while Preferences reports an authenticated user.
            LogoutCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(LogoutExecute, CanLogout);
            // Enabled only while an environment is selected, because the execute method reads
            // CurrentEnvironment.Name.
            LogoutAndChangeEnvironmentCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(LogoutAndChangeEnvironmentExecute, () => CurrentEnvironment != null);
            ResetWarningsCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(() =>
            {
                Preferences.Instance.EnableShowDialogIfPasswordRequired();
                Preferences.Instance.SetSuperCCSpecialEnabled(true);
            });
            ClearSearchHistoryCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(() =>
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Messages.ClearSavedSearchesMessage());
            });
            // hook into Preferences and update view when changed
            Preferences.Instance.PropertyChanged += (sender, args) => 
            {
                if (args.PropertyName == "AuthenticatedUser")
                    RaisePropertyChanged("CurrentUsername");
                if(args.PropertyName == "ContentLanguage")
                    RaisePropertyChanged("SelectedLanguage");
                // CommentIsAnonymously and CommentIsWithNick both derive from
                // CommentSubmitAnonymously, so one preference change raises both.
                if (args.PropertyName == "CommentSubmitAnonymously")
                {
                    RaisePropertyChanged("CommentIsAnonymously");
                    RaisePropertyChanged("CommentIsWithNick");
                }
                if (args.PropertyName == "CommentNickname")
                    RaisePropertyChanged("CommentNickname");
            };


            // set functions as a value
            FetchSetting("get_par2_enabled", (x) => _verifyAndRepairSetting = x, "VerifyAndRepairSetting");
            FetchSetting("get_extract_enabled", (x) => _extractSetting = x, "ExtractSetting");
            FetchSetting("get_use_alternative_port", (x) => _useAlternativePortSetting = x, "UseAlternativePortSetting");
            FetchSetting("get_download_directory", (x) => _downloadDirectory = x, "DownloadDirectory");
            // The log-level reply carries its value under log_level, not value. It becomes true
            // only for the exact string DEBUG, so any other level shows as off.
            FetchSetting("request_log_level", (x) => _debug = x == "DEBUG", "Debug", "log_level");

            ChangeDownloadDirectory = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ChangeDownloadDirectoryExecute);
            OpenLogFile = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(OpenLogFileExecute);
            LoadEnvironments();

            Preferences.Instance.OpenedSettingsWindow();
        }

        public System.Windows.Visibility DebugVisibility
        {
            get
            {
                return System.Windows.Visibility.Hidden;
            }
        }

        public string Title
        {
            get
            {
                return Resources.Strings.SettingsWindowViewModel_Title_Settings;
            }
        }

        public string CurrentUsername
        {
            get
            {
                // Falls back to a localized "not logged in" text when AuthenticatedUser is null.
                return Preferences.Instance.AuthenticatedUser ?? Resources.Strings.SettingsWindowViewModel_CurrentUsername_Not_logged_in;
            }
        }

        public System.Windows.Input.ICommand LogoutCommand { get; private set; }

        public System.Windows.Input.ICommand LogoutAndChangeEnvironmentCommand { get; private set; }

        public System.Windows.Input.ICommand ResetWarningsCommand { get; private set; }

        public System.Windows.Input.ICommand ClearSearchHistoryCommand { get; private set; }

        public bool AlwaysStartWithVLC {
            get { return Preferences.Instance.AlwaysStartWithVLC; }
            set { Preferences.Instance.AlwaysStartWithVLC = value; }
        }

        /// <summary>
        /// Builds a new list on every read. Matching a selected item against a freshly built list
        /// therefore depends on LanguageItem's value equality.
        /// </summary>
        public System.Collections.Generic.IList<LanguageItem> Languages
        {
            get
            {
                return new System.Collections.Generic.List<LanguageItem>()
                {
                    new LanguageItem(Resources.Strings.SettingsWindowViewModel_Languages_System_Default, ""),
                    new LanguageItem(Resources.Strings.SettingsWindowViewModel_Languages_English,"en"),
                    new LanguageItem(Resources.Strings.SettingsWindowViewModel_Languages_German, "de"),
                    new LanguageItem(Resources.Strings.SettingsWindowViewModel_Languages_French, "fr"),
                    new LanguageItem(Resources.Strings.SettingsWindowViewModel_Languages_Spanish, "es"),
                };
            }
        }

        public LanguageItem SelectedLanguage {
            get
            {
                // First throws InvalidOperationException when the stored ContentLanguage matches
                // none of the five settings, for example an unlisted code.
                return Languages.First(x => x.Setting == Preferences.Instance.ContentLanguage);
            }
            set
            {
                if (Preferences.Instance.ContentLanguage == value.Setting) return; // nothing changed, don't notify anything

                // The preference is stored and the view notified before the daemon and other
                // listeners are told.
                Preferences.Instance.ContentLanguage = value.Setting;
                RaisePropertyChanged("SelectedLanguage");
                SetLanguageOnDaemon(value.Setting);

                // notify PlatformService instances
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Messages.ContentLanguageChangedMessage(value.Setting));
            }
        }

        void SetLanguageOnDaemon(string language)
        {
            // Starts as an unset request. A non-empty code replaces it with a set request carrying
            // the code under value. For example, "de" sends set_preferred_language with value de,
            // while null or "" sends unset_preferred_language with no parameters.
            var request = new Protocol.ProtocolRequest("daemon", "unset_preferred_language", null);
            if (! string.IsNullOrEmpty(language))
            {
                request = new Protocol.ProtocolRequest("daemon", "set_preferred_language", new System.Collections.Generic.Dictionary<string, object>
                {
                    {"value", language}
                }); 
            }
            // The request is queued without a reply callback, so its outcome is not observed here.
            var connection = _kernel.Get<Protocol.ProtocolConnection>();
            connection.QueueRequest(request);
        }

        public bool CommentIsAnonymously
        {
            get
            {
                return Preferences.Instance.CommentSubmitAnonymously;
            }
            set
            {
                Preferences.Instance.CommentSubmitAnonymously = value;
            }
        }

        /// <summary>
        /// The inverse of CommentIsAnonymously over the same preference, so two options can each
        /// bind to one of them. Setting either property writes that single flag.
        /// </summary>
        public bool CommentIsWithNick
        {
            get
            {
                return !Preferences.Instance.CommentSubmitAnonymously;
            }
            set
            {
                Preferences.Instance.CommentSubmitAnonymously = !value;
            }
        }

        public string CommentNickname
        {
            get
            {
                return Preferences.Instance.CommentNickname;
            }
            set
            {
                Preferences.Instance.CommentNickname = value;
            }
        }

        #region Download Directory

        public string DownloadDirectory
        {
            get
            {
                return _downloadDirectory;
            }
            set
            {
                // The equality check suppresses redundant notifications. This setter only updates
                // the local field; ChangeDownloadDirectoryExecute is what tells the daemon.
                if (_downloadDirectory == value)
                {
                    return;
                }

                _downloadDirectory = value;
                RaisePropertyChanged("DownloadDirectory");
            }
        }

        public System.Windows.Input.ICommand ChangeDownloadDirectory { get; private set; }

        #endregion

        #region Verify And Repair Enabled

        public bool VerifyAndRepairSetting
        {
            get
            {
                return _verifyAndRepairSetting;
            }
            set
            {
                if (_verifyAndRepairSetting == value)
                {
                    return;
                }

                _verifyAndRepairSetting = value;
                // One toggle drives two daemon settings: par2 verification and par2 cleanup are
                // both switched on or off together.
                SendSetting("set_par2_enabled", value);
                SendSetting("set_par2_cleanup", value);
            }
        }

        #endregion

        #region Extract Enabled

        public bool ExtractSetting
        {
            get
            {
                return _extractSetting;
            }
            set
            {
                if (_extractSetting == value)
                {
                    return;
                }

                _extractSetting = value;
                // As with verify-and-repair, extraction and its cleanup are switched together.
                SendSetting("set_extract_enabled", value);
                SendSetting("set_extract_cleanup", value);
            }
        }

        #endregion

        #region Use Alternative Port

        public bool UseAlternativePortSetting
        {
            get
            {
                return _useAlternativePortSetting;
            }
            set
            {
                if (_useAlternativePortSetting == value)
                {
                    return;
                }

                _useAlternativePortSetting = value;
                SendSetting("set_use_alternative_port", value);
            }
        }

        #endregion

        /// <summary>
        /// Queues a request with no reply callback and a single parameter named by
        /// parameterProperty. For example, SendSetting("set_log_level", "DEBUG", "log_level") sends
        /// {log_level: DEBUG}.
        /// </summary>
        private void SendSetting(string key, object value, string parameterProperty = "value")
        {
            var connection = _kernel.Get<Protocol.ProtocolConnection>();
            connection.QueueRequest(new Protocol.ProtocolRequest("daemon", key, new System.Collections.Generic.Dictionary<string, object>
            {
                { parameterProperty, value },
            }));
        }

        #region Debugging

        public bool Debug
        {
            get
            {
                return _debug;
            }
            set
            {
                if (_debug == value)
                {
                    return;
                }

                _debug = value;
                // Maps the bool back to a level string: true sends DEBUG and false sends INFO. So
                // after a toggle the daemon level is always one of these two.
                SendSetting("set_log_level", value ? "DEBUG" : "INFO", "log_level");
            }
        }

        public System.Windows.Input.ICommand OpenLogFile { get; private set; }

        private void OpenLogFileExecute()
        {
            // UseShellExecute has the operating system open the log file path with its associated
            // program instead of running it as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Preferences.Instance.DaemonLogFile) { UseShellExecute = true });
        }

        #endregion

        #region Download Directory

        // Show Folder Dialog and Set new download directory
        private void ChangeDownloadDirectoryExecute()
        {
            // The using declaration disposes the dialog when the method returns. The dialog opens
            // at the current download directory.
            using var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = DownloadDirectory,
                ShowNewFolderButton = true,
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // On OK only, the daemon is told first, then the local field and the view are
                // updated at once without waiting for a reply. On cancel nothing changes.
                SendSetting("set_download_directory", dialog.SelectedPath, "value");
                _downloadDirectory = dialog.SelectedPath;
                RaisePropertyChanged("DownloadDirectory");
            }
        }

        #endregion

        /// <summary>
        /// action takes dynamic because replies carry values of different types, both bools and
        /// strings. When the reply arrives, the callback reads the named parameter, stores it
        /// through action, and then raises the property so bindings reread the field.
        /// </summary>
        private void FetchSetting(string key, System.Action<dynamic> action, string property, string responseProperty = "value")
        {
            var connection = _kernel.Get<Protocol.ProtocolConnection>();
            connection.QueueRequest(new Protocol.ProtocolRequest("daemon", key, null), (response) =>
            {
                action(response.Parameter[responseProperty]);
                RaisePropertyChanged(property);
            });
        }

        #region Logout

        private bool CanLogout()
        {
            return Preferences.Instance.IsAuthenticated;
        }

        /// <summary>
        /// Shared success path for both logout commands: it clears the stored user and broadcasts
        /// LoggedOutMessage to other listeners.
        /// </summary>
        private void LogoutSuccess()
        {
            Preferences.Instance.AuthenticatedUser = null;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Messages.LoggedOutMessage());
        }

        private void LogoutExecute()
        {
            var connection = _kernel.Get<Protocol.ProtocolConnection>();
            // The error callback does nothing, so a failed logout leaves the stored user and the
            // UI as they were.
            connection.QueueRequest(new Protocol.ProtocolRequest("auth", "logout", null), (d) => LogoutSuccess(), (error, message, response) => { });
        }

        #endregion

        #region Environment

        public System.Collections.ObjectModel.ObservableCollection<EnvironmentEntry> Environments
        {
            get { return _environments; }
        }

        /// <summary>
        /// The setter notifies on every assignment, including when the same value is assigned
        /// again.
        /// </summary>
        public EnvironmentEntry CurrentEnvironment
        {
            get { return _currentEnvironment; }
            set
            {
                _currentEnvironment = value;
                RaisePropertyChanged("CurrentEnvironment");
            }
        }

        private void LoadEnvironments()
        {
        }

        private void LogoutAndChangeEnvironmentExecute()
        {
            var connection = _kernel.Get<Protocol.ProtocolConnection>();
            // The auth service handles the environment switch by the selected entry's name. On
            // success the client runs the same LogoutSuccess cleanup as a plain logout.
            connection.QueueRequest(new Protocol.ProtocolRequest("auth", "set_environment", new System.Collections.Generic.Dictionary<string, object>
            {
                {"environment", CurrentEnvironment.Name}
            }), (d) => LogoutSuccess());
        }

        #endregion
    }

    /// <summary>
    /// Names one selectable environment. Only Name is sent when switching environments.
    /// </summary>
    public class EnvironmentEntry
    {
        public EnvironmentEntry(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
