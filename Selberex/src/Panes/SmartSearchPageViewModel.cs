/*
 * Drives a page listing the filegroups one smart search returns. The constructor wires the filter,
 * commands and messenger handlers, then runs the query at once. ExecuteQuery clears the results,
 * and PerformSearch starts a FilegroupResultFetcher that answers through OnFetchedResults or
 * OnError. Results go into a sorted list seen through a filter wrapper, and a trailing "more" row
 * pages further. After each fetch a two-second idle timer reports the top result's date as seen,
 * and new-result count messages for this search drive the new-results banner once a query has
 * completed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Selberex.Messages;
using Selberex.Preferences;
using Selberex.Resources;
using Selberex.Search;
using Selberex.Sidebar;
using Selberex.SmartSearch;
using Selberex.SmartSearch.Messages;
using Selberex.Util;
using Ninject;

namespace Selberex.Panes
{
	public class SmartSearchPageViewModel : ViewModelBase, ISidebarProvider, IPaneNavigation
	{
		private readonly IKernel _kernel;
		private readonly int _smartSearchId;
		private readonly string _query;
		private readonly FilegroupFilterViewModel _filter = new FilegroupFilterViewModel();
		private readonly SortedBindingList<IDataGridItem> _results = new SortedBindingList<IDataGridItem>();

		private readonly FilterBindingListWrapper<IDataGridItem> _filteredResults;

		private readonly InlineErrorControlHandler _inlineErrorControlHandler = new InlineErrorControlHandler();
		private bool _queryRunning;
		private Visibility _newResultsAvailableVisibility = Visibility.Collapsed;
		private IDataGridItem _selectedFilegroup;
		private string _newResultsLabel;
		private readonly SidebarPageHandler _sidebarPageHandler = new SidebarPageHandler(App.Kernel);
		private IResultFetcher _resultFetcher;
		private DispatcherTimer _seenTimer;
		/// <summary>
		/// Set by the first successful fetch and never cleared. Until then, count updates are
		/// ignored and DidShow does nothing.
		/// </summary>
		private bool _queryRan;

		public InlineErrorControlHandler InlineErrorControlHandler
		{
			get { return _inlineErrorControlHandler; }
		}

		public CommonCommands CommonCommands { get; private set; }
		public CopyrightPopup CopyrightPopup { get; private set; }

		public FilegroupFilterViewModel Filter
		{
			get { return _filter; }
		}

		public BindingList<IDataGridItem> ResultCollection { get { return _filteredResults.FilteredList; } }

		public string FirstNewFilegroupId { get; set; }
		public ICommand LoadNewResultsCommand { get; private set; }
		public ICommand EditSmartSearchCommand { get; private set; }

		public SmartSearchPageViewModel(IKernel kernel, int smartSearchId, string query)
		{
			_kernel = kernel;
			_smartSearchId = smartSearchId;
			_query = query;

			_filteredResults = new FilterBindingListWrapper<IDataGridItem>(_results);
			// Each filter change reapplies the filter's current predicate. The bound
			// ResultCollection is the wrapper's FilteredList, not _results itself.
			_filter.RefreshFilter += () => _filteredResults.Filter(_filter.IncludeItemDelegate());

			CommonCommands = new CommonCommands(kernel, () => SelectedFilegroup, () => SelectedFilegroups);
			CopyrightPopup = new CopyrightPopup();

			LoadNewResultsCommand = new RelayCommand(OnLoadNewResultsCommand);
			EditSmartSearchCommand = new RelayCommand(OnEditSmartSearchCommand);

			// Forwards preference row-height changes so bindings to this view model's RowHeight
			// refresh.
			Preferences.Preferences.Instance.PropertyChanged += (sender, args) => 
			{
				if (args.PropertyName == "RowHeight")
				{
					RaisePropertyChanged("RowHeight");
				}
			};

			Messenger.Default.Register<UserEditedSmartSearchMessage>(this, OnUserEditedSmartSearch);
			Messenger.Default.Register<SmartSearchNewFilegroupCountUpdatedMessage>(this, OnNewFilegroupCountUpdate);

			ExecuteQuery();
		}

		public int RowHeight
		{
			get { return Preferences.Preferences.Instance.RowHeight; }
			set
			{
				Preferences.Preferences.Instance.RowHeight = value;
				RaisePropertyChanged("RowHeight");
			}
		}

		private void OnEditSmartSearchCommand()
		{
			Messenger.Default.Send(new EditSmartSearchMessage(_smartSearchId));
		}

		public Visibility NewResultsAvailableVisibility
		{
			get { return _newResultsAvailableVisibility; }
			private set
			{
				_newResultsAvailableVisibility = value;
				RaisePropertyChanged("NewResultsAvailableVisibility");
			}
		}

		public string NewResultsLabel
		{
			get { return _newResultsLabel; }
			private set
			{
				_newResultsLabel = value;
				RaisePropertyChanged("NewResultsLabel");
			}
		}

		private void OnNewFilegroupCountUpdate(SmartSearchNewFilegroupCountUpdatedMessage obj)
		{
			if (!_queryRan)
				return;

			if (obj.SmartSearchId != _smartSearchId)
				return;

			// A count of zero or less hides the banner. A count of 1 uses the singular text, and a
			// count of 3 fills the plural format with 3.
			if (obj.NewFilegroupsCount <= 0)
			{
				NewResultsAvailableVisibility = Visibility.Collapsed;
			}
			else
			{
				NewResultsAvailableVisibility = Visibility.Visible;
				if (obj.NewFilegroupsCount == 1)
				{
					// The singular text goes through Format with no arguments, so it must hold no
					// placeholders.
					NewResultsLabel = string.Format(Strings.SmartSearchPageViewModel_OnNewFilegroupCountUpdate_Singular);
				}
				else
				{
					NewResultsLabel = string.Format(Strings.SmartSearchPageViewModel_OnNewFilegroupCountUpdate_Plural,
					                                obj.NewFilegroupsCount);
				}
			}
		}

		private void OnLoadNewResultsCommand()
		{
			NewResultsAvailableVisibility = Visibility.Collapsed;
			ExecuteQuery();
		}

		private void OnUserEditedSmartSearch(UserEditedSmartSearchMessage message)
		{
			if (message.SmartSearch.Id == _smartSearchId)
			{
				ExecuteQuery();
			}
		}

		public bool QueryRunning
		{
			get
			{
				return _queryRunning;
			}
			set
			{
				// A set to the same value returns early, so the Cursor and NoSearchResultsFound
				// notifications fire only on real transitions.
				if(_queryRunning == value)
						return;

				_queryRunning = value;
				RaisePropertyChanged("QueryRunning");
				RaisePropertyChanged("Cursor");
				RaisePropertyChanged("NoSearchResultsFound");
			}
		}

		public bool NoSearchResultsFound
		{
			// Checks the unfiltered _results, so a filter that hides every row does not produce
			// the no-results state.
			get { return !_queryRunning && _results.Count == 0; }
		}

		public Cursor Cursor
		{
			get
			{
				if (QueryRunning)
				{
					return Cursors.Wait;
				}
				return Cursors.Arrow;
			}
		}

		public IDataGridItem SelectedFilegroup
		{
			get { return _selectedFilegroup; }
			set
			{
				_selectedFilegroup = value;
				// The sidebar pages are rebuilt on every assignment, null included.
				_sidebarPageHandler.RenewSidebarPages(value);
				RaisePropertyChanged("SelectedFilegroup");
			}
		}

		public ObservableCollection<Page> SidebarPages
		{
			get { return _sidebarPageHandler.SidebarPages; }
		}

		public IEnumerable<IDataGridItem> SelectedFilegroups { get; set; }

		private void ExecuteQuery()
		{
			_results.Clear();
			PerformSearch(Preferences.Preferences.Instance.InitialLiveSearchResultCount);
		}

		private void PerformSearch(int resultCount, int offset = 0, IDataGridItem resultToRemove = null, bool clickedLoadAll = false)
		{
			QueryRunning = true;
			_inlineErrorControlHandler.Clear();

			// When paging, the clicked more row is removed first, so the count passed to
			// FetchResults covers real rows only.
			if (resultToRemove != null)
			{
				_results.Remove(resultToRemove);
			}
			
			// Any fetcher still referenced is cancelled and replaced, so _resultFetcher always
			// points at the newest fetch.
			if(_resultFetcher != null)
				_resultFetcher.Cancel();

			_resultFetcher = new FilegroupResultFetcher(_kernel, new SmartSearchInputData(_smartSearchId, _query));
			_resultFetcher.FetchError += OnError;
			// clickedLoadAll is captured per fetch, so a load-all request keeps its reply from
			// adding another more row.
			_resultFetcher.FetchedResults += (sender, args) => OnFetchedResults(args, clickedLoadAll);
			_resultFetcher.FetchResults(offset, resultCount, _results.Count);
		}

		private void OnFetchedResults(FetchedResultsEventArgs args, bool clickedLoadAll)
		{
			_queryRan = true;

			// If the server sends a latest-seen date D, the last result dated after it becomes
			// FirstNewFilegroupId. For dates D+3, D+2, D+1, D-1 that picks the D+1 row; otherwise
			// the previous id stays.
			dynamic latestSeenFilegroup = args.Response.Parameter["latest_seen_filegroup"];

			if (latestSeenFilegroup != null)
			{
				var firstNewFilegroup = args.Results.LastOrDefault(x => x.Date > latestSeenFilegroup);
				if (firstNewFilegroup != null)
				{
					FirstNewFilegroupId = firstNewFilegroup.Id;
				}
			}

			QueryRunning = false;
			_resultFetcher = null;

			// Change events are switched off during the bulk add, and a single ResetBindings
			// follows, so bound views refresh once rather than per item.
			_results.RaiseListChangedEvents = false;
			foreach (var result in args.Results)
			{
				_results.Add(result);
			}
			_results.RaiseListChangedEvents = true;
			_results.ResetBindings();

			if (args.MoreToLoad && !clickedLoadAll)
			{
				// Taken before the more row is added, so it counts real rows only and becomes the
				// next offset: 50 rows give offset 50.
				var count = _results.Count;
				var loadMoreItem = new MoreDataGridItem
									   {
										   IsMoreRow = true,
										   NextLoadResultCount = Preferences.Preferences.Instance.ResultsCount
									   };
				loadMoreItem.LoadMoreCommand = () => PerformSearch(Preferences.Preferences.Instance.ResultsCount, count, loadMoreItem);
				// Load all asks for AllResultsCount and passes true, so its reply adds no further
				// more row.
				loadMoreItem.LoadAllCommand = () => PerformSearch(Preferences.Preferences.Instance.AllResultsCount, count, loadMoreItem, true);

				_results.Add(loadMoreItem);
			}

			StartSeenTimer();

			RaisePropertyChanged("NoSearchResultsFound");
		}

		private void StartSeenTimer()
		{
			if (_seenTimer != null)
				_seenTimer.Stop();

			// This DispatcherTimer overload starts the timer right away. ApplicationIdle priority
			// delays the tick until the dispatcher is idle, and each fetch restarts the two
			// seconds.
			_seenTimer = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.ApplicationIdle, OnSeenTimerExpired, App.Current.Dispatcher);
		}

		private void OnSeenTimerExpired(object sender, EventArgs e)
		{
			_seenTimer.Stop();
			_seenTimer = null;
			
			// The first result's date is reported as the highest seen. An empty list sends
			// nothing.
			if(_results.Count > 0)
				Messenger.Default.Send(new HighestFilegroupSeenUpdate(_smartSearchId, _results[0].Date));
		}

		private void OnError(object sender, FetchErrorEventArgs args)
		{
			// Resets the same state as a successful fetch but keeps the existing rows and leaves
			// _queryRan unchanged. The retry command reruns ExecuteQuery, which reloads from
			// scratch.
			QueryRunning = false;
			_resultFetcher = null;

			_inlineErrorControlHandler.SetError(Strings.ErrorOnSearching, 
				ErrorString.Lookup(args.Response), 
				args.Message,
				new RelayCommand(ExecuteQuery));
		}

		public void DidShow()
		{
			// Only after a completed query does showing the page start a one-off updater for this
			// search. Its result goes through the same handler as messenger updates.
			if (_queryRan)
			{
				// reset update badge
				var updater = new SmartSearchUpdater(_kernel, new List<int> { _smartSearchId });
				updater.SmartSearchUpdated += (sender, args) => 
					OnNewFilegroupCountUpdate(new SmartSearchNewFilegroupCountUpdatedMessage(args.SmartSearchId, args.NewFilegroupsCount));

				updater.Start();
			}
		}

		public void WillNavigateAway()
		{
		}
	}
}
