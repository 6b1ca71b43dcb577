/*
 * Backs the main window: it holds the navigation list, the sidebar pages of the current main page,
 * the download mode, the speed limit and the quota flag, and it reacts to Messenger messages for
 * login, logout, navigation, category reloads and queued NZB or filegroup requests. Daemon state
 * is read and written through ProtocolConnection requests resolved from the Ninject kernel, and
 * the results are applied in callbacks. Queue requests that arrive before authentication and a
 * running daemon are buffered. LoggedIn reloads navigation, fetches mode, flags, error report URL
 * and speed limit, then replays that buffer. Settings, category and NZB chooser windows are opened
 * from commands here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.ObjectModel;
using Selberex.Categories;
using Selberex.Download;
using Selberex.Messages;
using Selberex.Navigation;
using Selberex.NZB;
using Selberex.Panes;
using Selberex.Preferences;
using Selberex.Protocol;
using Selberex.Sidebar;
using Selberex.Util;
using Microsoft.Win32;
using Ninject;
using Selberex.Resources;
using log4net;
using Selberex.SmartSearch;
using Selberex.SmartSearch.Messages;
using TaskDialogInterop;
using ProtocolConnectionError = Selberex.Protocol.ProtocolConnection.ProtocolConnectionError;
using ProtocolConnectionFailureDelegate = Selberex.Protocol.ProtocolConnection.FailureDelegate;

namespace Selberex
{
    internal class MainWindowViewModel : ViewModelBase
    {
        private readonly IKernel _kernel;
        private readonly DaemonHandler _daemonHandler;
        /// <summary>
        /// Holds exactly the entries that the last navigation load added to _navigationEntriesList,
        /// so a reload can remove them and keep the static entries.
        /// </summary>
        private readonly IList<NavigationEntry> _dynamicallyLoadedEntries = new List<NavigationEntry>();
        private NavigationLoader _navigationLoader;
        /// <summary>
        /// Starts with the static navigation entries; dynamic entries are added and removed in
        /// place so the ListCollectionView wrapping it sees every change.
        /// </summary>
        private readonly ObservableCollection<NavigationEntry> _navigationEntriesList =
            new ObservableCollection<NavigationEntry>(Navigation.Navigation.StaticNavigationEntries());
        /// <summary>
        /// NZB queue requests received while not authenticated or while the daemon is not running;
        /// LoggedIn replays them in arrival order and then clears the list.
        /// </summary>
        private readonly IList<QueueNzbMessage> _preAuthNzbMessages = new List<QueueNzbMessage>();
        /// <summary>
        /// Filegroup ids parsed from URLs that arrived before authentication and a running daemon;
        /// replayed and cleared by LoggedIn.
        /// </summary>
        private readonly IList<ulong> _preAuthFilegroupMessage = new List<ulong>();
        /// <summary>
        /// Grouped and sorted view over _navigationEntriesList that the window binds to; it is
        /// built in the constructor.
        /// </summary>
        private readonly ListCollectionView _navigationEntries;
        private readonly QuotaUpdater _quotaUpdater;
        private readonly SavedSearchHandler _savedSearchHandler = new SavedSearchHandler(20);
        public SavedSearchHandler SavedSearchHandler
        {
            get { return _savedSearchHandler; }
        } 
        private CategoryWindow _categoryWindow;
        private NavigationEntry _currentNavigationItem;
        private object _currentPage;
        private bool _isLoggedIn;
        private bool _isUnlimited;
        private string _query;
        private DownloadMode _selectedDownloadMode;
        private Page _selectedSidebarPage;
        private SettingsWindow _settingsWindow;
        private ObservableCollection<Page> _sidebarPages;
        /// <summary>
        /// Non-null only between choosing the make-custom entry and the timer tick that asks the
        /// user for a custom value.
        /// </summary>
        private DispatcherTimer _customSpeedLimitChooseTimer;
        /// <summary>
        /// Selection to restore if the custom speed dialog is cancelled; handed to the message and
        /// then cleared in the timer callback.
        /// </summary>
        private SpeedLimit _customSpeedLimitPreviousLimit;
        private SpeedLimit _selectedSpeedLimit;

        public MainWindowViewModel(IKernel kernel, DaemonHandler daemonHandler)
        {
            _kernel = kernel;
            _daemonHandler = daemonHandler;
            _quotaUpdater = new QuotaUpdater(kernel);

            // Sets the initial logged-out state through the setter, so IsLoggedIn raises its
            // change notification from the start.
            LoggedOut(null);

            // Assigns the field directly rather than the setter, so building the view model sends
            // no set_download_mode request to the daemon.
            _selectedDownloadMode = DownloadModes.First(x => x.DaemonValue == 0);
            // The smart search handler gets the same list that backs the navigation view, so its
            // entries appear beside the categories.
            _smartSearchHandler = new SmartSearchHandler(_kernel, _navigationEntriesList);

            Messenger.Default.Register<LoggedInMessage>(this, LoggedIn);
            Messenger.Default.Register<LoggedOutMessage>(this, LoggedOut);
            Messenger.Default.Register<MainPaneNavigationMessage>(this, MainNavigationChanged);
            Messenger.Default.Register<ReloadCategoriesMessage>(this, ReloadCategories);
            Messenger.Default.Register<ContentLanguageChangedMessage>(this, ContentLanguageChanged);
            Messenger.Default.Register<QueueNzbMessage>(this, HandleQueueNzbMessage);
            Messenger.Default.Register<QueueFilegroupUrlMessage>(this, HandleQueueFilegroupMessage);
            // A category window closed through this message is nulled here. A window closed by the
            // user is nulled by its own Closed handler, so the next Add or Edit opens a new one.
            Messenger.Default.Register<CloseCategoryWindowMessage>(this, d =>
                                                                              {
                                                                                  if (_categoryWindow == null) return;
                                                                                  _categoryWindow.Close();
                                                                                  _categoryWindow = null;
                                                                              });
            Messenger.Default.Register<ClearSavedSearchesMessage>(this, d => _savedSearchHandler.Clear());
            OpenFacebookUrlCommand = new RelayCommand(OpenFacebookUrlExecute);
            // Keeps at most one settings window: a second request only focuses the open one, and
            // the Closed handler clears the field so a later request builds a fresh window.
            OpenSettingsWindow = new RelayCommand(() =>
                                                      {
                                                          if (_settingsWindow != null)
                                                          {
                                                              _settingsWindow.Focus();
                                                              return;
                                                          }
                                                          _settingsWindow = new SettingsWindow(new SettingsWindowViewModel(App.Kernel));
                                                          _settingsWindow.Closed += (d, e) => _settingsWindow = null;
                                                          _settingsWindow.Show();
                                                      });
            // Opening an NZB file and the account page are only enabled while the preferences
            // report the user as authenticated.
            OpenNZBCommand = new RelayCommand(OpenNZBExecute, () => Preferences.Preferences.Instance.IsAuthenticated);
            RemoveNavigationEntryCommand = new RelayCommand(RemoveNavigationEntryExecute, IsEditAndRemoveableEntry);
            EditNavigationEntryCommand = new RelayCommand(EditNavigationEntryExecute, IsEditAndRemoveableEntry);
            OpenAccountPageCommand = new RelayCommand(OpenAccountPage, () => Preferences.Preferences.Instance.IsAuthenticated);

            _navigationEntries = new ListCollectionView(_navigationEntriesList);
            // Entries are grouped by the name of their NavigationGroup and groups are ordered by
            // its SortOrder, ascending.
            _navigationEntries.GroupDescriptions.Add(new PropertyGroupDescription("NavigationGroup.Name"));
            _navigationEntries.SortDescriptions.Add(new SortDescription("NavigationGroup.SortOrder", ListSortDirection.Ascending));

            // Mirrors the number of runnable downloads onto the download entry's badge whenever
            // the download status reports that property changed.
            kernel.Get<IDownloadStatus>().PropertyChanged += (sender, e) =>
                                                                 {
                                                                     if (e.PropertyName == "NumberOfRunnableDownloads")
                                                                         Navigation.Navigation.DownloadNavigationEntry.BadgeCount =
                                                                             _kernel.Get<IDownloadStatus>
                                                                                 ().NumberOfRunnableDownloads;
                                                                 };
            kernel.Get<IDownloadStatus>().DownloadFinished += DownloadFinished;
            AddCategoryCommand = new RelayCommand(AddCategoryExecute);
            // Restores the library badge count saved in preferences, so unseen finished downloads
            // stay counted across restarts.
            Navigation.Navigation.LibraryNavigationEntry.BadgeCount = Preferences.Preferences.Instance.LibraryBadgeCount;
            CreateSpeedLimits();
            // Runs last, after every Messenger registration and the speed limit list are in place.
            App.ParseCommandLineArguments(SingleInstance<App>.CommandLineArgs);
        }

        public QuotaUpdater QuotaUpdater
        {
            get { return _quotaUpdater; }
        }

        public bool IsUnlimited
        {
            get { return _isUnlimited; }
            set
            {
                _isUnlimited = value;
                RaisePropertyChanged("IsUnlimited");
                RaisePropertyChanged("QuotaVisibility");
            }
        }

        /// <summary>
        /// The quota display is hidden for accounts flagged unlimited; IsUnlimited raises this
        /// property's change so the binding updates.
        /// </summary>
        public Visibility QuotaVisibility
        {
            get { return IsUnlimited ? Visibility.Hidden : Visibility.Visible; }
        }

        /// <summary>
        /// Each read builds a new list of three modes whose daemon values are 0, 1 and 2; selection
        /// is matched by DaemonValue, not by instance.
        /// </summary>
        public IList<DownloadMode> DownloadModes
        {
            get
            {
                return new List<DownloadMode>
                {
                    new DownloadMode(Strings.MainWindowViewModel_DownloadModes_Normal, 0),
                    new DownloadMode(Strings.MainWindowViewModel_DownloadModes_Flatrate, 1),
                    new DownloadMode(Strings.MainWindowViewModel_DownloadModes_Bonus, 2),
                };
            }
        }

        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            private set
            {
                _isLoggedIn = value;
                RaisePropertyChanged("IsLoggedIn");
            }
        }

        public DownloadMode SelectedDownloadMode
        {
            get { return _selectedDownloadMode; }
            // Setting a different mode from the UI pushes it to the daemon; reloads from the
            // daemon assign the field directly so they don't echo back.
            set
            {
                if (_selectedDownloadMode == value)
                    return;

                _selectedDownloadMode = value;
                RaisePropertyChanged("SelectedDownloadMode");
                SetDaemonDownloadMode(_selectedDownloadMode.DaemonValue);
            }
        }

        public string SearchQuery
        {
            get { return _query; }
            // Every assignment is broadcast as a SearchQueryMessage, even when the text is
            // unchanged.
            set
            {
                _query = value;
                Messenger.Default.Send(new SearchQueryMessage(value));
            }
        }

        public Visibility SidebarComboboxVisiblity
        {
            // The sidebar picker is shown only when there are at least two pages: null or a single
            // page hides it.
            get { return SidebarPages == null ? Visibility.Hidden : SidebarPages.Count <= 1 ? Visibility.Hidden : Visibility.Visible; }
        }

        public ObservableCollection<Page> SidebarPages
        {
            get { return _sidebarPages; }
            // Also raises SidebarComboboxVisiblity, since that value depends on the page count of
            // the new collection.
            set
            {
                _sidebarPages = value;
                RaisePropertyChanged("SidebarPages");
                RaisePropertyChanged("SidebarComboboxVisiblity");
            }
        }

        public Page SelectedSidebarPage
        {
            get { return _selectedSidebarPage; }
            // A non-null choice is recorded in preferences before the change is announced.
            // ShowSidebarPageMessage is sent for null as well.
            set
            {
                if (_selectedSidebarPage == value)
                    return;
                _selectedSidebarPage = value;
                if (value != null) Preferences.Preferences.Instance.SidebarSelected(value);
                RaisePropertyChanged("SelectedSidebarPage");
                Messenger.Default.Send(new ShowSidebarPageMessage(value));
            }
        }

        public ICommand OpenSettingsWindow { get; private set; }
        public ICommand OpenNZBCommand { get; private set; }
        public ICommand AddCategoryCommand { get; private set; }
        public ICommand NavigationItemCommand { get; private set; }
        public ICommand RemoveNavigationEntryCommand { get; private set; }
        public ICommand EditNavigationEntryCommand { get; private set; }
        public ICommand OpenAccountPageCommand { get; private set; }
        public ListCollectionView NavigationEntries
        {
            get { return _navigationEntries; }
        }
        public NavigationEntry CurrentNavigationItem
        {
            get { return _currentNavigationItem; }
            set
            {
                _currentNavigationItem = value;
                RaisePropertyChanged("CurrentNavigationItem");
            }
        }

        public ICommand OpenFacebookUrlCommand { get; private set; }
        /// <summary>
        /// Runs the password check before the library badge update on every finished download.
        /// </summary>
        private void DownloadFinished(object sender, DownloadEventArgs e)
        {
            HandleMightBePassword(e);
            HandleLibrary(e);
        }

        /// <summary>
        /// Counts a finished download toward the library badge only when it has no error, is not
        /// still in temp, and the library page is not the one showing. The new count is saved to
        /// preferences right away.
        /// </summary>
        private void HandleLibrary(DownloadEventArgs downloadEventArgs)
        {
            if (downloadEventArgs.Download.Error.Value != 0 || downloadEventArgs.Download.IsInTemp)
                return;
            if (_currentPage is LibraryPage)
                return;
            Navigation.Navigation.LibraryNavigationEntry.BadgeCount += 1;
            Preferences.Preferences.Instance.LibraryBadgeCount = Navigation.Navigation.LibraryNavigationEntry.BadgeCount;
        }

        /// <summary>
        /// Opening the library page clears the badge and its saved count, then reloads the page's
        /// LibraryPageViewModel, which its DataContext is cast to.
        /// </summary>
        private void HandleLibrary(MainPaneNavigationMessage mainPaneNavigationMessage)
        {
            var libraryPage = mainPaneNavigationMessage.NewPage as LibraryPage;
            if (libraryPage == null) return;
            Navigation.Navigation.LibraryNavigationEntry.BadgeCount = 0;
            Preferences.Preferences.Instance.LibraryBadgeCount = 0;
            var context = (LibraryPageViewModel)libraryPage.DataContext;
            context.Reload();
        }

        /// <summary>
        /// Reacts only to the 'password might be required' error. With the dialog turned off, the
        /// stored choice decides whether the download is resumed; otherwise the user is asked.
        /// </summary>
        private void HandleMightBePassword(DownloadEventArgs e)
        {
            if (e.Download.Error.Value != Models.DownloadError.ErrorValuePasswordMightBeRequired) return;
            if (!Preferences.Preferences.Instance.ShowDialogIfPasswordRequired())
            {
                if (Preferences.Preferences.Instance.ContinueDownloadingIfPasswordRequired())
                {
                    _kernel.Get<IDownloadService>().ResumeDownload(e.Download.Id);
                }
                return;
            }

            var result = TaskDialog.Show(new TaskDialogOptions
                {
                    CommandButtons = new[]
                                         {
                                             Strings.MainWindowViewModel_DownloadFinished_StopDownloading,
                                             Strings.MainWindowViewModel_DownloadFinished_ContinueDownloading,
                                         },
                    MainInstruction = string.Format(Strings.MainWindowViewModel_DownloadFinished_ProbablyRequiresPasswordMessage, e.Download.Name),
                    Content = e.Download.Error.AdditionalDetails,
                    VerificationText = Strings.MainWindowViewModel_RememberMyDecision,
                });

            // Command button indexes follow the array order above: 0 is stop and 1 is continue, so
            // only 1 resumes the download.
            if (result.CommandButtonResult == 1)
            {
                _kernel.Get<IDownloadService>().ResumeDownload(e.Download.Id);
            }
            // Remembering the decision turns the dialog off for later downloads and stores whether
            // continue was chosen, which the early branch above then applies.
            if (result.VerificationChecked == true)
            {
                Preferences.Preferences.Instance.DisableShowDialogIfPasswordRequired();
                Preferences.Preferences.Instance.SetContinueDownloadingIfPasswordRequires(result.CommandButtonResult == 1);
            }
        }

        /// <summary>
        /// Queues immediately only when the user is authenticated and the daemon is running;
        /// otherwise the request waits for LoggedIn.
        /// </summary>
        private void HandleQueueNzbMessage(QueueNzbMessage obj)
        {
            if (Preferences.Preferences.Instance.IsAuthenticated && _daemonHandler.IsRunning)
                QueueNzbFile(obj.Filename);
            else
                _preAuthNzbMessages.Add(obj);
        }

        /// <summary>
        /// Accepts only URLs with both 'firstload' and 'filegroup' as whole path segments and a
        /// numeric last segment. For example, '.../firstload/filegroup/12345' yields id 12345. A
        /// trailing slash leaves an empty last segment, which fails to parse, so the URL is
        /// ignored.
        /// </summary>
        private void HandleQueueFilegroupMessage(QueueFilegroupUrlMessage obj)
        {
            var split = new List<string>(obj.Url.Split('/'));
            if (!split.Contains("firstload") || !split.Contains("filegroup"))
                return;
            ulong filegroupId;
            if (!ulong.TryParse(split[split.Count - 1], out filegroupId))
                return;
            if (Preferences.Preferences.Instance.IsAuthenticated && _daemonHandler.IsRunning)
                QueueFilegroupId(filegroupId);
            else
                _preAuthFilegroupMessage.Add(filegroupId);
        }

        private void QueueFilegroupId(ulong filegroupId)
        {
            // The daemon service takes the id as a decimal string.
            _kernel.Get<IDownloadService>().DownloadFilegroup(filegroupId.ToString());
        }

        private void OpenAccountPage()
        {
            // The daemon returns the account link; version and language placeholders are filled in
            // before it is opened with the shell.
            var request = new ProtocolRequest("daemon", "get_member_account_link", null, ProtocolRequest.RequestPriority.PriorityNormal);
            var protocolConnection = _kernel.Get<ProtocolConnection>();
            protocolConnection.QueueRequest(request, response =>
                                                         {
                                                             Process.Start(new ProcessStartInfo(
                                                                 VersionUtils.ReplaceVersionAndLanguage(
                                                                     response.Parameter["value"])) { UseShellExecute = true });
                                                         });
        }

        /// <summary>
        /// CanExecute for both Edit and Remove: only custom categories and smart searches can be
        /// changed, and nothing can when no entry is selected.
        /// </summary>
        private bool IsEditAndRemoveableEntry()
        {
            if (CurrentNavigationItem == null)
                return false;
            if (CurrentNavigationItem is CustomCategoryNavigationItem
                || CurrentNavigationItem is SmartSearchNavigationEntry)
                return true;
            return false;
        }

        private void RemoveNavigationEntryExecute()
        {
            if (CurrentNavigationItem == null)
                return;
            // A custom category is deleted on the daemon first; it leaves both local lists only in
            // the success callback, so a failed request keeps it visible.
            if (CurrentNavigationItem is CustomCategoryNavigationItem)
            {
                var navigationItem = (CustomCategoryNavigationItem)CurrentNavigationItem;
                var protocolConnection = _kernel.Get<ProtocolConnection>();
                var arguments = new Dictionary<string, object>();
                arguments.Add("newsgroup_category_name", navigationItem.Name);
                protocolConnection.QueueRequest(
                    new ProtocolRequest("browse", "delete_newsgroup_category", arguments,
                                        ProtocolRequest.RequestPriority.PriorityNormal), d =>
                                                                                             {
                                                                                                 _dynamicallyLoadedEntries.Remove(navigationItem);
                                                                                                 _navigationEntriesList.Remove(navigationItem);
                                                                                             });
            }
            // Smart searches are removed locally through their handler, with no request built
            // here.
            if (CurrentNavigationItem is SmartSearchNavigationEntry)
            {
                var smartSearchNavigationEntry = (SmartSearchNavigationEntry)CurrentNavigationItem;
                _smartSearchHandler.Remove(smartSearchNavigationEntry);
            }
        }

        private void AddCategoryExecute()
        {
            // Add and Edit share one category window; while it is open, either command only
            // focuses it.
            if (_categoryWindow != null)
            {
                _categoryWindow.Focus();
                return;
            }
            _categoryWindow = new CategoryWindow(new CategoryWindowViewModel(_kernel, GetNewCategoryName()));
            _categoryWindow.Closed += ((d, e) => _categoryWindow = null);
            _categoryWindow.Show();
        }

        private void EditNavigationEntryExecute()
        {
            // Smart searches are edited elsewhere in response to this message, so the category
            // window check below does not apply to them.
            if (CurrentNavigationItem is SmartSearchNavigationEntry)
            {
                Messenger.Default.Send(new EditSmartSearchMessage(((SmartSearchNavigationEntry)CurrentNavigationItem).SmartSearchId));
                return;
            }
            if (_categoryWindow != null)
            {
                _categoryWindow.Focus();
                return;
            }

            // Only custom categories open the editor, which is prefilled with the current name and
            // newsgroups.
            if (CurrentNavigationItem == null || !(CurrentNavigationItem is CustomCategoryNavigationItem)) return;

            var navigationItem = (CustomCategoryNavigationItem)CurrentNavigationItem;
            _categoryWindow = new CategoryWindow(
                new CategoryWindowViewModel(_kernel, navigationItem.Name, navigationItem.Newsgroups));
            _categoryWindow.Closed += ((d, e) => _categoryWindow = null);
            _categoryWindow.Show();
        }

        /// <summary>
        /// Tries the template with 1, 2, 3 and so on and returns the first name no category uses.
        /// If the names built from 1 and 2 exist, the one built from 3 is returned. Null comes back
        /// only if every count below int.MaxValue is taken.
        /// </summary>
        private string GetNewCategoryName()
        {
            for (var i = 1; i < int.MaxValue; i++)
            {
                var newCategoryName = string.Format(Strings.MainWindowViewModel_GetNewCategoryName_NewCategoryTemplate, i);
                if (!CategoryNameUsed(newCategoryName))
                    return newCategoryName;
            }
            return null;
        }

        /// <summary>
        /// Checks only entries in the category group; names are compared with ==, so the match is
        /// exact and case-sensitive.
        /// </summary>
        private bool CategoryNameUsed(string possibleCategoryName)
        {
            return _navigationEntriesList.Any(navigationEntry =>
                                                   navigationEntry.NavigationGroup == NavigationGroup.CategoryNavigationGroup &&
                                                   navigationEntry.Name == possibleCategoryName);
        }

        /// <summary>
        /// Sends a message instead of queueing directly, so the file goes through
        /// HandleQueueNzbMessage and is buffered when the daemon is not yet running.
        /// </summary>
        private void OpenNZBExecute()
        {
            var openFileDialog = new OpenFileDialog { Filter = "NZB Files (*.nzb)|*.nzb" };
            if (openFileDialog.ShowDialog() != true)
                return;
            Messenger.Default.Send(new QueueNzbMessage(openFileDialog.FileName));
        }

        /// <summary>
        /// Opens the file chooser window for the NZB. Missing file or folder errors become an
        /// ErrorMessage for the user; any other exception propagates.
        /// </summary>
        private void QueueNzbFile(string filename)
        {
            try
            {
                var nzbFileChooser = new NzbFileChooser(new NzbFileChooserViewModel(filename, _kernel));
                nzbFileChooser.Show();
            }
            catch (DirectoryNotFoundException ex)
            {
                Messenger.Default.Send(new ErrorMessage(Strings.MainWindowViewModel_QueueNzbFile_NzbFileErrorTitle,
                                                        Strings.MainWindowViewModel_QueueNzbFile_NzbFileErrorMessage,
                                                        ex.Message));
            }
            catch (FileNotFoundException ex)
            {
                Messenger.Default.Send(new ErrorMessage(Strings.MainWindowViewModel_QueueNzbFile_NzbFileErrorTitle,
                                                        Strings.MainWindowViewModel_QueueNzbFile_NzbFileErrorMessage,
                                                        ex.Message));
            }
        }

        /// <summary>
        /// Asks the daemon for a URL and opens whatever it returns with the shell; no failure
        /// callback is given.
        /// </summary>
        private void OpenFacebookUrlExecute()
        {
            var protocolConnection = _kernel.Get<ProtocolConnection>();
            protocolConnection.QueueRequest(
                new ProtocolRequest("daemon", "get_facebook_url", null, ProtocolRequest.RequestPriority.PriorityNormal),
                response => Process.Start(new ProcessStartInfo(response.Parameter["value"]) { UseShellExecute = true })
                );
        }

        /// <summary>
        /// A content language change and a category reload both rebuild the daemon-loaded
        /// navigation entries.
        /// </summary>
        private void ContentLanguageChanged(ContentLanguageChangedMessage obj)
        {
            ReloadDynamicNavigation();
        }

        private void ReloadCategories(ReloadCategoriesMessage obj)
        {
            ReloadDynamicNavigation();
        }

        private void MainNavigationChanged(MainPaneNavigationMessage message)
        {
            // Stores the new page first, because the library badge logic checks it when a download
            // finishes.
            _currentPage = message.NewPage;
            HandleSidebar(message);
            HandleLibrary(message);
        }

        private void HandleSidebar(MainPaneNavigationMessage message)
        {
            // Pages whose DataContext is not an ISidebarProvider get no sidebar: the collection is
            // cleared and the sidebar hidden.
            var viewWithSidebar = message.NewPage.DataContext as ISidebarProvider;
            if (viewWithSidebar == null)
            {
                SidebarPages = null;
                Messenger.Default.Send(new SidebarVisibilityMessage(Visibility.Hidden));
                return;
            }
            SidebarPages = viewWithSidebar.SidebarPages;
            // When the provider's collection changes, the page chosen by preferences is set on the
            // field directly, bypassing the setter, so nothing new is saved to preferences. The
            // picker visibility is recalculated either way.
            SidebarPages.CollectionChanged += (d, e) =>
                                                  {
                                                      if (SidebarPages != null && SidebarPages.Count > 0)
                                                      {
                                                          _selectedSidebarPage = (Page)Preferences.Preferences.Instance.GetNextSidebarObject(SidebarPages);
                                                          RaisePropertyChanged("SelectedSidebarPage");
                                                          Messenger.Default.Send(new ShowSidebarPageMessage(_selectedSidebarPage));
                                                      }
                                                      RaisePropertyChanged("SidebarComboboxVisiblity");
                                                  };
            // The first page goes through the setter, so it is saved to preferences and shown.
            if (SidebarPages.Count > 0)
                SelectedSidebarPage = SidebarPages.First();
            Messenger.Default.Send(new SidebarVisibilityMessage(Visibility.Visible));
        }

        private void LoggedOut(LoggedOutMessage obj)
        {
            // Only marks the view model as logged out; buffered requests and loaded entries are
            // left as they are.
            IsLoggedIn = false;
        }

        /// <summary>
        /// IsLoggedIn is not set here. It turns true only when the get_download_mode reply arrives
        /// in FetchDownloadMode.
        /// </summary>
        private void LoggedIn(LoggedInMessage obj)
        {
            ReloadDynamicNavigation();
            FetchDownloadMode();
            FetchFlags();
            FetchErrorReportUrl();
            LoadSpeedLimit();
            // Replays buffered requests now that the user is authenticated, then empties each
            // buffer so they run only once.
            foreach (var nzbMessage in _preAuthNzbMessages)
            {
                QueueNzbFile(nzbMessage.Filename);
            }
            _preAuthNzbMessages.Clear();
            foreach (var filegroupId in _preAuthFilegroupMessage)
            {
                QueueFilegroupId(filegroupId);
            }
            _preAuthFilegroupMessage.Clear();

            HandleSuperCCSpecial();
            
        }
        private void HandleSuperCCSpecial()
        {
            // Each login builds a new SuperCCSpecial with the shared QuotaUpdater and runs it.
            var superCCSpecial = new SuperCCSpecial(_kernel, _quotaUpdater);
            superCCSpecial.Run();
        }
        private void FetchErrorReportUrl()
        {
            var protocolConnection = _kernel.Get<ProtocolConnection>();
            // Stores the daemon's error report URL in preferences; failures are ignored and the
            // stored value is kept.
            protocolConnection.QueueRequest(
                new ProtocolRequest("daemon", "get_error_report_url", null, ProtocolRequest.RequestPriority.PriorityNormal),
                response => Preferences.Preferences.Instance.ErrorReportUrl = response.Parameter["value"], (error, message, response) => { });
        }

        private void FetchFlags()
        {
            var protocolConnection = _kernel.Get<ProtocolConnection>();
            protocolConnection.QueueRequest(
                new ProtocolRequest("auth", "request_customer_flags", null,
                                    ProtocolRequest.RequestPriority.PriorityNormal),
                response =>
                    {
                        // The account is unlimited only if some entry in 'flags' has
                        // 'flag_is_unlimited' as its 'flag' value; an empty list sets false. A
                        // failed request leaves IsUnlimited unchanged.
                        var isUnlimited = false;
                        foreach (dynamic flag in response.Parameter["flags"])
                        {
                            if (flag["flag"] == "flag_is_unlimited")
                                isUnlimited = true;
                        }
                        IsUnlimited = isUnlimited;
                    }, (error, message, response) => { });
        }

        private void ReloadDynamicNavigation()
        {
            // Drops only the entries a previous load added; static entries in the list stay.
            foreach (var dynamicallyLoadedEntry in _dynamicallyLoadedEntries)
            {
                _navigationEntriesList.Remove(dynamicallyLoadedEntry);
            }
            _dynamicallyLoadedEntries.Clear();
            var navigationLoader = new NavigationLoader(App.Kernel);
            // Only the latest load adds its entries, so reloads that overlap leave no duplicates.
            _navigationLoader = navigationLoader;
            navigationLoader.LoadNavigation(list =>
                                                {
                                                    if (navigationLoader != _navigationLoader)
                                                        return;
                                                    foreach (var navigationEntry in list)
                                                    {
                                                        _dynamicallyLoadedEntries.Add(navigationEntry);
                                                        _navigationEntriesList.Add(navigationEntry);
                                                    }
                                                });
        }

        private void FetchDownloadMode()
        {
            var protocolConnection = _kernel.Get<ProtocolConnection>();
            // Uses high priority so the mode, and with it the logged-in state, is known early
            // after login.
            protocolConnection.QueueRequest(
                new ProtocolRequest("download", "get_download_mode", null, ProtocolRequest.RequestPriority.PriorityHigh),
                response =>
                {
                    long mode = response.Parameter["mode"];
                    // First throws if the daemon reports a mode without a matching entry among the
                    // three values 0, 1 and 2.
                    _selectedDownloadMode = DownloadModes.First(x => x.DaemonValue == mode);
                    RaisePropertyChanged("SelectedDownloadMode");
                    // This reply is what marks the window as logged in, both after login and after
                    // a failed mode change.
                    IsLoggedIn = true;
                }, (error, message, response) => { });
        }

        private void SetDaemonDownloadMode(int daemonValue)
        {
            // IsLoggedIn is false while the change is pending. Success sets it back to true. On
            // failure FetchDownloadMode reloads the daemon's actual mode, which restores the
            // selection and IsLoggedIn, and an error is shown.
            IsLoggedIn = false;
            var protocolConnection = _kernel.Get<ProtocolConnection>();
            protocolConnection.QueueRequest(
                new ProtocolRequest("download", "set_download_mode", new Dictionary<string, object>
                                                                              {
                                                                                  {"mode", daemonValue}
                                                                              }, ProtocolRequest.RequestPriority.PriorityNormal),
                response => IsLoggedIn = true,
                (error, message, response) =>
                {
                    FetchDownloadMode();
                    Messenger.Default.Send(new ErrorMessage(Strings.MainWindowViewModel_SetDaemonDownloadMode_Could_not_change_download_mode_, string.Format(Strings.PleaseRestartAndTryAgain, App.ProductName), message));
                });
        }

        private ObservableCollection<SpeedLimit> _speedLimits = new ObservableCollection<SpeedLimit>();
        private readonly SmartSearchHandler _smartSearchHandler;
        /// <summary>
        /// Bound list of choices: the fixed presets, at most one custom value, and the make-custom
        /// entry last.
        /// </summary>
        public ObservableCollection<SpeedLimit> SpeedLimits
        {
            get { return _speedLimits; }
            set { _speedLimits = value; }
        }

        public SpeedLimit SelectedSpeedLimit
        {
            get { return _selectedSpeedLimit; }
            set
            {
                if (_selectedSpeedLimit == value)
                    return;
                var previous = _selectedSpeedLimit;
                _selectedSpeedLimit = value;
                // Picking the make-custom entry does not change the daemon's limit; it opens the
                // custom value prompt and keeps the previous selection to restore.
                if (value.IsMakeCustom)
                {
                    EscapeSetterAndLetUserChooseCustomSpeedLimit(previous);
                }
                else
                {
                    SetSpeedLimit(value);
                }
            }
        }

        private void EscapeSetterAndLetUserChooseCustomSpeedLimit(SpeedLimit previous)
        {
            // This method allows the code to set _selectedSpeedLimit = previous, so that the view gets updated.
            // The message is then sent with a slight delay, so that the combobox can update itself, to show
            // the previous speed limit while the dialog is showing.
            _customSpeedLimitPreviousLimit = previous;
            _customSpeedLimitChooseTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(1), DispatcherPriority.Normal, EscapeSetterAndLetUserChooseCustomSpeedLimitTimerCallback, Application.Current.Dispatcher);
            _customSpeedLimitChooseTimer.Start();
        }
        /// <summary>
        /// The timer fires once: it is stopped and released, then the prompt message carries the
        /// success and cancel callbacks plus the selection to restore.
        /// </summary>
        private void EscapeSetterAndLetUserChooseCustomSpeedLimitTimerCallback(object sender, EventArgs e)
        {
            _customSpeedLimitChooseTimer.Stop();
            _customSpeedLimitChooseTimer = null;
            Messenger.Default.Send(new CustomSpeedLimitMessage(SetCustomUserSpeedLimit, UserCanceledCustomSpeedLimit, _customSpeedLimitPreviousLimit));
            _customSpeedLimitPreviousLimit = null;
        }
        /// <summary>
        /// Sets the field rather than the property, so the restored limit is not sent to the daemon
        /// again; the change notification moves the combobox back.
        /// </summary>
        private void UserCanceledCustomSpeedLimit(SpeedLimit previous)
        {
            _selectedSpeedLimit = previous;
            RaisePropertyChanged("SelectedSpeedLimit");
        }

        /// <summary>
        /// A chosen value replaces any earlier custom entry, is sent to the daemon, becomes the
        /// selection and is saved to preferences so it reappears in the list on the next start.
        /// </summary>
        private void SetCustomUserSpeedLimit(int speedLimit)
        {
            var customSpeedLimit = ReplaceCustomLimit(speedLimit);
            SetSpeedLimit(customSpeedLimit);
            _selectedSpeedLimit = customSpeedLimit;
            Preferences.Preferences.Instance.CustomSpeedLimit = speedLimit;
            RaisePropertyChanged("SelectedSpeedLimit");
        }

        /// <summary>
        /// Limits are held in kB/s and sent in bytes per second: 400 becomes 409600, and 0 (no
        /// limit) stays 0. Success needs no handling; a failure shows an error message.
        /// </summary>
        private void SetSpeedLimit(SpeedLimit value)
        {
            var connection = _kernel.Get<ProtocolConnection>();
            var request = new ProtocolRequest("download", "set_speed_limit", new Dictionary<string, object>
                                                                                  {
                                                                                      { "speed_limit", value.Limit * 1024 }
                                                                                  }, ProtocolRequest.RequestPriority.PriorityNormal);
            connection.QueueRequest(request, _ => { }, (error, message, response) =>
            {
                    Messenger.Default.Send(new ErrorMessage("Could not set speed limit.", string.Format("The speed limit could not be set. Please try restarting {0} and try again.", App.ProductName), message));
            });
        }

        private void LoadSpeedLimit()
        {
            var connection = _kernel.Get<ProtocolConnection>();
            var request = new ProtocolRequest("download", "get_speed_limit", null, ProtocolRequest.RequestPriority.PriorityNormal);
            // The daemon value is divided by 1024 with integer division: 102400 selects the 100
            // preset, while 100000 gives 97, which no preset matches, so it becomes the custom
            // entry.
            connection.QueueRequest(request, 
                response => SelectSpeedLimit((int)response.Parameter["speed_limit"] / 1024), (error, message, response) => { });
        }

        /// <summary>
        /// Keeps at most one custom entry: any entry marked IsCustom is removed, and the new one
        /// goes just before the final entry, the make-custom choice added last in
        /// CreateSpeedLimits. With the 11 initial entries it is inserted at index 10.
        /// </summary>
        private SpeedLimit ReplaceCustomLimit(int speedLimit)
        {
            var customSpeedLimit = new SpeedLimit(string.Format(Strings.MainWindowViewModel_DynamicCustomLimit, speedLimit), speedLimit, true);
            var prevCustom = _speedLimits.FirstOrDefault(limit => limit.IsCustom);
            if (prevCustom != null)
            {
                _speedLimits.Remove(prevCustom);
            }
            _speedLimits.Insert(_speedLimits.Count - 1, customSpeedLimit);
            return customSpeedLimit;
        }

        private void SelectSpeedLimit(int speedLimit)
        {
            // Selects the entry whose Limit matches. An unmatched value becomes the custom entry
            // and is saved as the custom limit. The field is set directly, so nothing is sent back
            // to the daemon.
            var limitForDaemon = _speedLimits.FirstOrDefault(limit => limit.Limit == speedLimit);
            if (limitForDaemon == null)
            {
                limitForDaemon = ReplaceCustomLimit(speedLimit);
                Preferences.Preferences.Instance.CustomSpeedLimit = speedLimit;
            }
            _selectedSpeedLimit = limitForDaemon;
            RaisePropertyChanged("SelectedSpeedLimit");
        }

        /// <summary>
        /// Builds ten presets from 0 (no limit) to 8000 kB/s with the make-custom entry last, which
        /// ReplaceCustomLimit depends on. No limit is selected locally until LoadSpeedLimit reads
        /// the daemon's value after login.
        /// </summary>
        private void CreateSpeedLimits()
        {
            _speedLimits.Add(new SpeedLimit(Strings.MainWindowViewModel_CreateSpeedLimits_No_Limit, 0, false));
            _speedLimits.Add(new SpeedLimit(Strings.MainWindowViewModel_CreateSpeedLimits__50_kB_s, 50, false));
            _speedLimits.Add(new SpeedLimit(Strings.MainWindowViewModel_CreateSpeedLimits__100_kB_s, 100, false));
            _speedLimits.Add(new SpeedLimit(Strings.MainWindowViewModel_CreateSpeedLimits__200_kB_s, 200, false));
            _speedLimits.Add(new SpeedLimit(Strings.MainWindowViewModel_CreateSpeedLimits__400_kB_s, 400, false));
            _speedLimits.Add(new SpeedLimit(Strings.MainWindowViewModel_CreateSpeedLimits__800_kB_s, 800, false));
            _speedLimits.Add(new SpeedLimit(Strings.MainWindowViewModel_CreateSpeedLimits__1000_kB_s, 1000, false));
            _speedLimits.Add(new SpeedLimit(Strings.MainWindowViewModel_CreateSpeedLimits__2000_kB_s, 2000, false));
            _speedLimits.Add(new SpeedLimit(Strings.MainWindowViewModel_CreateSpeedLimits__4000_kB_s, 4000, false));
            _speedLimits.Add(new SpeedLimit(Strings.MainWindowViewModel_CreateSpeedLimits__8000_kB_s, 8000, false));
            _speedLimits.Add(new SpeedLimit(Strings.MainWindowViewModel_CreateSpeedLimits_Custom____, true));
            SelectSpeedLimit(0);
            // Restores a previously chosen custom value as a list entry without selecting it or
            // sending it to the daemon.
            if (Preferences.Preferences.Instance.HasCustomSpeedLimit)
            {
                ReplaceCustomLimit(Preferences.Preferences.Instance.CustomSpeedLimit);
            }
        }
    }
}
