/*
 * Acts as the application shell: it builds the view model around a daemon handler, starts the
 * auto-update loop and the daemon, and turns messenger messages into dialogs, navigation, sidebar
 * changes and taskbar progress. The navigation and sidebar columns stay hidden until the daemon
 * reports an authenticated user. AfterDaemonStart then shows either the login page or AfterAuth,
 * which restores the columns, fills the navigation list and starts download status. Each
 * main-frame navigation tells the old pane it is being left and the new pane it is shown, through
 * IPaneNavigation. On exit the temp directory is deleted and the daemon stopped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Shell;
using AppLimit.NetSparkle;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using Selberex.Download;
using Selberex.LCDScreen;
using Selberex.Messages;
using Selberex.Navigation;
using Selberex.Panes;
using Selberex.Preferences;
using Selberex.Protocol;
using Selberex.Resources;
using Selberex.Util;
using MahApps.Metro.Controls;
using Ninject;
using Button = System.Windows.Controls.Button;
using Image = System.Windows.Controls.Image;
using UserControl = System.Windows.Controls.UserControl;

namespace Selberex {
	/// <summary>
	///   Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : MetroWindow {
		private static readonly ILog Logger = LogManager.GetLogger(typeof(MainWindow));

		/// <summary>
		/// Holds the design-time Width and MinWidth of every column that is hidden before login,
		/// keyed by column name plus "Width" or "MinWidth"; ShowColumns reads these back after
		/// HideColumns has set them to zero.
		/// </summary>
		private readonly IDictionary<string, object> _columnsDefaultSettings = new Dictionary<string, object>();
		/// <summary>
		/// Navigation column, sidebar column and sidebar splitter: hidden while no user is logged
		/// in.
		/// </summary>
		private readonly IList<ColumnDefinition> _columnsToHide = new List<ColumnDefinition>();
		private readonly DaemonHandler _daemonHandler;
		private readonly MainWindowViewModel _mainWindowViewModel;
		private readonly Sparkle _sparkle;
		private readonly IList<ColumnDefinition> _sidebarColumns = new List<ColumnDefinition>();
		/// <summary>
		/// A separate copy of the sidebar widths, so a SidebarVisibilityMessage can toggle the
		/// sidebar on its own without touching the navigation column.
		/// </summary>
		private readonly IDictionary<string, object> _sidebarSettings = new Dictionary<string, object>();
		private InteractiveHelpHandler _interactiveHelpHandler;
		private LCDStatusDownloadUpdater _lcdUpdater;
		/// <summary>
		/// Kept because in the Navigated event the frame already holds the new page, so the
		/// previous page can only be found here.
		/// </summary>
		private object _shownContent;

		public MainWindow() {
			_daemonHandler = new DaemonHandler();
			// Set the data context for binding bidirectional elements in the GUI file.
			_mainWindowViewModel = new MainWindowViewModel(App.Kernel, _daemonHandler);
			DataContext = _mainWindowViewModel;

			InitializeComponent();

			try {
				// CreateDirectory does nothing if the folder exists; a failure is shown as an
				// error dialog and construction continues.
				Directory.CreateDirectory(Preferences.Preferences.Instance.GetTempDirectory);
			}
			catch (Exception e) {
				OnErrorMessage(new ErrorMessage("Could not create temp directory", "Could not create temp directory.",
					e.Message));
			}

			// auto update
			_sparkle = new Sparkle(Preferences.Preferences.Instance.AutoUpdateUrl);
			// OnExit ignores its arguments, so passing nulls here is enough to delete the temp
			// directory and stop the daemon before the update is applied.
			_sparkle.beforeExit += delegate {
				// shut down process before applying auto update
				OnExit(null, null);
			};
			_sparkle.StartLoop(true, true);

			// InitializeColumns must run before HideColumns: it captures the widths from XAML, and
			// in the reverse order it would store zeros that ShowColumns would later restore.
			InitializeColumns();
			HideColumns();

			// Clearing the default key gestures of BrowseBack stops the keyboard from navigating
			// the frames back.
			NavigationCommands.BrowseBack.InputGestures.Clear();

			Messenger.Default.Register<ErrorMessage>(this, OnErrorMessage);
			Messenger.Default.Register<NeedAuthMessage>(this, OnNeedAuthMessage);
			Messenger.Default.Register<SidebarVisibilityMessage>(this, x => {
				if (x.Visibility == System.Windows.Visibility.Visible) {
					ShowSidebar();
				}
				else {
					HideSidebar();
				}
			});
			Messenger.Default.Register<ShowSidebarPageMessage>(this, x => {
				sidebarFrame.Navigate(x.Page);
			});
			Messenger.Default.Register<LoggedOutMessage>(this, LoggedOut);
			Messenger.Default.Register<SearchQueryMessage>(this, NavigateToSearch);
			Messenger.Default.Register<CustomSpeedLimitMessage>(this, CustomSpeedLimit);
			Messenger.Default.Register<NavigateMessage>(this, OnNavigateMessage);

			Application.Current.Exit += OnExit;

			// AfterDaemonStart runs once the daemon is up; ShutdownAction is handed over as the
			// way to ask the daemon to stop.
			_daemonHandler.StartDaemon(AfterDaemonStart, Preferences.Preferences.Instance.DaemonPidFile,
				ShutdownAction);

			// -1 leaves no entry selected until AfterAuth or a NavigateMessage picks one.
			navigationView.Loaded += delegate { navigationView.SelectedIndex = -1; };

			Title = VersionUtils.GetAppNameAndVersion();

			// Subscribed before the first Navigate so that StartPage already receives DidShow.
			mainFrame.Navigated += OnFrameNavigated;
			mainFrame.Navigate(new StartPage());
			Messenger.Default.Send(new PushLCDMessageMessage(Strings.MainWindow_MainWindow_WelcomeToSelberex, true));

			_lcdUpdater = new LCDStatusDownloadUpdater(App.Kernel);

			// Must exist before the progress handlers below are registered, as they write to its
			// state and value.
			TaskbarItemInfo = new TaskbarItemInfo();
			Messenger.Default.Register<CurrentDownloadProgress>(this, OnCurrentDownloadProgress);
			Messenger.Default.Register<CurrentDownloadHideProgress>(this, OnCurrentDownloadHideProgress);
		}

		private void OnNavigateMessage(NavigateMessage message) {
			NavigateTo(message.Entry);
		}

		private void NavigateTo(NavigationEntry entry) {
			navigationView.SelectedItem = entry;
		}

		private void ShutdownAction() {
			var connection = App.Kernel.Get<ProtocolConnection>();
			// Queued with high priority and no success or error callbacks, so any reply is
			// ignored.
			connection.QueueRequest(new ProtocolRequest("daemon", "shutdown", null,
				ProtocolRequest.RequestPriority.PriorityHigh), null, null);
		}

		private void CustomSpeedLimit(CustomSpeedLimitMessage obj) {
			var speedLimitDialog = new CustomSpeedLimitDialog();
			// ShowDialog returns a nullable bool; only true counts as confirmed, while false or
			// null hands Previous back through CanceledAction so the caller can restore the old
			// limit.
			if (speedLimitDialog.ShowDialog() == true) {
				obj.Action.Invoke(speedLimitDialog.SpeedLimit);
			}
			else {
				obj.CanceledAction.Invoke(obj.Previous);
			}
		}

		private void OnCurrentDownloadHideProgress(CurrentDownloadHideProgress obj) {
			TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
		}

		private void OnCurrentDownloadProgress(CurrentDownloadProgress obj) {
			if (obj.Indeterminate) {
				TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
			}
			else {
				TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
				// Sets the taskbar fraction as (Current - Min) / (Max - Min); with Min 0,
				// Current 30 and Max 120 the taskbar shows 0.25 of the bar filled.
				TaskbarItemInfo.ProgressValue = (obj.Current - obj.Min)/(obj.Max - obj.Min);
			}
		}

		private void OnNeedAuthMessage(NeedAuthMessage obj) {
			// The auth error is shown only while the preferences still mark the user as
			// authenticated; otherwise the message is dropped.
			if (Preferences.Preferences.Instance.IsAuthenticated) {
				Messenger.Default.Send(new ErrorMessage(Strings.ProtocolConnection_AuthError_Title,
					Strings.ProtocolConnection_AuthError_Content));
			}
		}

		private void NavigateToSearch(SearchQueryMessage obj) {
			// The query itself is not read here; DoSearch has already stored it in the view model,
			// and this only selects the search page entry.
			NavigateTo(Navigation.Navigation.DefaultSearchPageNavigationEntry);
		}

		private void OnErrorMessage(ErrorMessage message) {
			// If no main instruction is set, the dialog repeats the title there.
			var mainInstruction = message.MainInstruction ?? message.Title;
			TaskDialogInterop.TaskDialog.ShowMessage(this, message.Title, mainInstruction,
				message.Content, message.Details, null, null,
				message.Buttons,
				message.Icon);
		}

		private void OnFrameNavigated(object sender, NavigationEventArgs e) {
			// Notify the pane shown before in the main frame that we navigated away from it;
			// mainFrame.Content is already the new page here
			IPaneNavigation paneNavigation = null;
			// Null on the first navigation, so no pane is told it is being left.
			if (_shownContent != null) {
				paneNavigation = TryFindPaneNavigation(_shownContent);
				if (paneNavigation != null) {
					paneNavigation.WillNavigateAway();
				}
			}
			_shownContent = e.Content;

			Logger.InfoFormat("Navigated to: {0}", e.Content);
			Messenger.Default.Send(new MainPaneNavigationMessage((FrameworkElement) e.Content));

			paneNavigation = TryFindPaneNavigation(e.Content);
			if (paneNavigation != null) {
				paneNavigation.DidShow();
			}
		}

		/// <summary>
		/// Accepts either a page that implements IPaneNavigation itself or an element whose
		/// DataContext does; returns null for anything else.
		/// </summary>
		private IPaneNavigation TryFindPaneNavigation(object obj) {
			var paneNavigation = obj as IPaneNavigation;
			if (paneNavigation != null) {
				return paneNavigation;
			}

			var element = obj as FrameworkElement;
			if (element != null) {
				paneNavigation = element.DataContext as IPaneNavigation;
				if (paneNavigation != null) {
					return paneNavigation;
				}
			}
			return null;
		}

		private void AfterDaemonStart() {
			// Asks the daemon for the auto-update URL first; the reply arrives asynchronously and
			// only updates the preferences.
			UpdateAutoUpdateUrl();

			// the preferences have already been set by sdaemon
			if (!Preferences.Preferences.Instance.IsAuthenticated) {
				ShowLoginForm();
			}
			else {
				Messenger.Default.Send(new LoggedInMessage());
				AfterAuth();
			}
		}

		private void UpdateAutoUpdateUrl() {
			var connection = App.Kernel.Get<ProtocolConnection>();
			connection.QueueRequest(new ProtocolRequest("daemon", "get_autoupdate_url", null,
				ProtocolRequest.RequestPriority.PriorityNormal), delegate(ProtocolResponse x) {
					// Stored in the preferences; the Sparkle instance built in the constructor
					// keeps the URL it was created with.
					Preferences.Preferences.Instance.AutoUpdateUrl = x.Parameter["url"];
				}
				, delegate(ProtocolConnection.ProtocolConnectionError error, string message, ProtocolResponse response) {
					Logger.WarnFormat("Could not fetch auto update url from daemon {0}", message);
				});
		}

		private void LoggedOut(LoggedOutMessage obj) {
			// Clearing the selection lets AfterAuth's selection of the default search entry
			// register as a change after the next login.
			HideColumns();
			// Cleared so that selecting the search entry again after the next login shows it
			navigationView.SelectedItem = null;
			ShowLoginForm();
			Preferences.Preferences.Instance.AuthenticatedUser = null;
		}

		private void ShowLoginForm() {
			var page = new LoginPage();
			// AfterAuth runs again on every login from this page.
			page.LoggedIn += delegate { AfterAuth(); };
			mainFrame.Navigate(page);
		}

		private void AfterAuth() {
			ShowColumns();
			// ItemsSource is set only after the first login; later logins reuse the same entries.
			if (navigationView.ItemsSource == null) {
				navigationView.ItemsSource = _mainWindowViewModel.NavigationEntries;
			}

			navigationView.SelectedItem = Navigation.Navigation.DefaultSearchPageNavigationEntry;

			App.Kernel.Get<IDownloadStatus>().Start();

			// Timer is used because otherwise "Search..." will appear, this workaround is used to get the real placeholder text shown
			var timer = new System.Windows.Threading.DispatcherTimer();
			timer.Tick += delegate {
				SearchBox.Focus();
				timer.Stop();
			};
			timer.Interval = TimeSpan.FromMilliseconds(100);
			timer.Start();
			// A new InteractiveHelpHandler is created on every login and replaces the previous
			// one.
			_interactiveHelpHandler = new InteractiveHelpHandler(MainGrid, SearchBox, SettingsButton, navigationView);
			_interactiveHelpHandler.Help();
		}

		private void OnExit(object sender, ExitEventArgs e) {
			try {
				// A failed delete is only logged, so the daemon is still stopped.
				RemoveTempDirectory();
			}
			catch (Exception ex) {
				Logger.Error("Could not delete temp directory: ", ex);
			}
			_daemonHandler.StopDaemon();
		}

		private void RemoveTempDirectory() {
			if (Directory.Exists(Preferences.Preferences.Instance.GetTempDirectory)) {
				// Recursive delete removes all downloaded temp content along with the folder.
				Directory.Delete(Preferences.Preferences.Instance.GetTempDirectory, true);
			}
		}

		/// <summary>
		/// Makes the first navigation column fill the room the other columns leave. With an
		/// ItemsPresenter 300 wide and two other columns 80 and 40 wide, the first column gets 300
		/// - 80 - 40 - 10 = 170.
		/// </summary>
		private void Navigation_SizeChanged(object sender, SizeChangedEventArgs e) {
			if (!e.WidthChanged) {
				return;
			}

			var gridView = navigationView.View as GridView;
			// Walks the template (Decorator, then ScrollViewer, then ItemsPresenter) and gives up
			// quietly if any part is not there yet, for example before the template is applied.
			var border = VisualTreeHelper.GetChild(navigationView, 0) as Decorator;
			if (border == null) {
				return;
			}
			var scrollViewer = border.Child as ScrollViewer;
			if (scrollViewer == null) {
				return;
			}
			var itemsPresenter = scrollViewer.Content as ItemsPresenter;
			if (itemsPresenter == null) {
				return;
			}

			gridView.Columns[0].Width = itemsPresenter.ActualWidth;

			for (var i = 1; i < gridView.Columns.Count; i++) {
				gridView.Columns[0].Width -= gridView.Columns[i].ActualWidth;
			}

			// Magic number.
			gridView.Columns[0].Width -= 10;
		}

		private void SelectSearchQuery() {
			// The editable text box is found by its template part name inside SearchBox; the
			// method does nothing if it is not found.
			var txt = UI.FindChild<TextBox>(SearchBox, "PART_EditableTextBox");
			if (txt == null) {
				return;
			}
			txt.SelectAll();
		}

		/// <summary>
		/// Dropping the back entry after each navigation keeps the frame's journal empty, so there
		/// is no back history.
		/// </summary>
		private void mainFrame_Navigated(object sender, NavigationEventArgs e) {
			((Frame) sender).NavigationService.RemoveBackEntry();
		}

		protected override void OnSourceInitialized(EventArgs e) {
			base.OnSourceInitialized(e);

			// Restores the window position saved by OnMainWindowClosing at the end of the last
			// session.
			WindowPlacement.SetPlacement(mainWindow, Properties.Settings.Default.MainWindowPlacement);
		}

		private void OnMainWindowClosing(object sender, CancelEventArgs e) {
			Properties.Settings.Default.MainWindowPlacement = WindowPlacement.GetPlacement(mainWindow);
			Properties.Settings.Default.Save();
		}

		#region show/hide columns

		/// <summary>
		/// For a column named "sidebarColumn" this gives "sidebarColumnMinWidth"; WidthKey gives
		/// "sidebarColumnWidth".
		/// </summary>
		private static string MinWidthKey(string name) {
			return name + "MinWidth";
		}

		private static string WidthKey(string name) {
			return name + "Width";
		}

		private void InitializeColumns() {
			_columnsToHide.Add(navigationColumn);
			_columnsToHide.Add(sidebarColumn);
			_columnsToHide.Add(sidebarSplitter);

			_sidebarColumns.Add(sidebarColumn);
			_sidebarColumns.Add(sidebarSplitter);

			foreach (var col in _columnsToHide) {
				_columnsDefaultSettings[WidthKey(col.Name)] = col.Width;
				_columnsDefaultSettings[MinWidthKey(col.Name)] = col.MinWidth;
			}

			foreach (var col in _sidebarColumns) {
				_sidebarSettings[WidthKey(col.Name)] = col.Width;
				_sidebarSettings[MinWidthKey(col.Name)] = col.MinWidth;
			}
		}

		private void HideColumns() {
			foreach (var col in _columnsToHide) {
				// MinWidth is zeroed too, because a non-zero MinWidth would keep the column
				// visible at width 0.
				col.Width = new GridLength(0);
				col.MinWidth = 0;
			}
		}

		private void ShowColumns() {
			foreach (var col in _columnsToHide) {
				// The casts match the types stored by InitializeColumns: GridLength for Width and
				// double for MinWidth.
				col.Width = (GridLength) _columnsDefaultSettings[WidthKey(col.Name)];
				col.MinWidth = (double) _columnsDefaultSettings[MinWidthKey(col.Name)];
			}
		}

		private void HideSidebar() {
			foreach (var col in _sidebarColumns) {
				col.Width = new GridLength(0);
				col.MinWidth = 0;
			}
		}

		private void ShowSidebar() {
			foreach (var col in _sidebarColumns) {
				col.Width = (GridLength) _sidebarSettings[WidthKey(col.Name)];
				col.MinWidth = (double) _sidebarSettings[MinWidthKey(col.Name)];
			}
		}

		#endregion

		#region dosearch

		private void SearchButtonClick(object sender, RoutedEventArgs e) {
			DoSearch(SearchBox.Text);
		}

		private void SearchBox_KeyDown(object sender, KeyEventArgs e) {
			// Only the Return key starts a search; every other key is left to the box.
			if (e.Key != Key.Return) {
				return;
			}

			Logger.Info("Enter pressed, searching for: " + SearchBox.Text);
			DoSearch(SearchBox.Text);
		}

		private void SearchBox_DropDownClosed(object sender, EventArgs e) {
			// Searches only when the chosen text differs from the current query, so closing the
			// dropdown without a new choice does not repeat the search.
			if (_mainWindowViewModel.SearchQuery != SearchBox.Text) {
				DoSearch(SearchBox.Text);
				Logger.Info("DropDownClosed: Doing search for " + SearchBox.Text);
			}
		}

		private void DoSearch(string query) {
			// Order: the query goes to the view model, is moved to the top of the saved searches,
			// is selected in the box, and then its text is fully selected so the next typing
			// replaces it.
			_mainWindowViewModel.SearchQuery = query;
			_mainWindowViewModel.SavedSearchHandler.AddSearch(query); // add to list of saved searches
			SearchBox.SelectedItem = query;
			SelectSearchQuery();
		}

		#endregion
	}
}
