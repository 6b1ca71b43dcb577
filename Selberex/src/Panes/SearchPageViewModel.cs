/*
 * Backs the search page: changing the query, search type or predicates clears the result list and
 * starts a fetch. Fetched rows are added to a sorted list that a filter wrapper mirrors into
 * ResultCollection. Only one fetcher is held at a time, and each new search cancels the one before
 * it. When the fetcher reports more results, a placeholder row is appended whose load-more and
 * load-all commands remove it and fetch from the current count. Errors go to the inline error
 * handler with a retry command, and the selected row drives the sidebar pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Ninject;
using Selberex.Messages;
using Selberex.Models;
using Selberex.PredicateEditor;
using Selberex.Preferences;
using Selberex.Search;
using Selberex.Sidebar;
using Selberex.Util;

namespace Selberex.Panes
{
    public class SearchPageViewModel :
        ViewModelBase, ISidebarProvider
    {
        private readonly IKernel _kernel;

        public enum SearchType
        {
            General,
            Video,
            MusicAlbum,
            MusicSong
        }

        public InlineErrorControlHandler InlineErrorControlHandler { get { return _inlineErrorControlHandler; } }
        public CommonCommands CommonCommands { get; private set; }
        public CopyrightPopup CopyrightPopup { get; private set; }

        public FilegroupFilterViewModel Filter { get { return _filter; } }
        private readonly FilegroupFilterViewModel _filter = new FilegroupFilterViewModel();

        /// <summary>
        /// Views bind to the filtered copy, not to _results, so filter changes never touch the
        /// fetched data.
        /// </summary>
        public BindingList<IDataGridItem> ResultCollection { get { return _filteredResults.FilteredList; } }
        private readonly SortedBindingList<IDataGridItem> _results = new SortedBindingList<IDataGridItem>();
        private readonly FilterBindingListWrapper<IDataGridItem> _filteredResults;
        
        /// <summary>
        /// Keeps NoSearchResultsFound false until a non-empty query has run, so the empty list at
        /// start-up is not reported as "no results".
        /// </summary>
        private bool _beforeFirstQuery = true;
        private IList<PredicateEditorResultEntry> _predicateResults;
        private string _query;
        private SearchType _searchTypeSelected;
        private bool _queryRunning;
        private readonly InlineErrorControlHandler _inlineErrorControlHandler = new InlineErrorControlHandler();
        private IDataGridItem _selectedFilegroup;
        /// <summary>
        /// Set in PerformSearch and cleared on results or error; while non-null, the next search
        /// cancels it.
        /// </summary>
        private IResultFetcher _resultFetcher;
        private readonly SidebarPageHandler _sidebarPageHandler = new SidebarPageHandler(App.Kernel);

        public SearchPageViewModel(IKernel kernel)
        {
            _kernel = kernel;
            _filteredResults = new FilterBindingListWrapper<IDataGridItem>(_results);
            // A filter change re-filters the rows already fetched without querying again.
            _filter.RefreshFilter += delegate { _filteredResults.Filter(_filter.IncludeItemDelegate()); };

            // Getters rather than values, so the commands read whatever is selected when they run.
            CommonCommands = new CommonCommands(
                kernel,
                () => SelectedFilegroup,
                () => SelectedFilegroups);
            CopyrightPopup = new CopyrightPopup();

            SaveAsSmartSearchCommand = new RelayCommand(SaveAsSmartSearchExecute, CanSaveAsSmartSearch);

            Messenger.Default.Register<SearchQueryMessage>(this, x =>
            {
                Query = x.SearchQuery;
            });

            // Relays RowHeight changes made elsewhere so bindings to this view model's RowHeight
            // refresh too.
            Preferences.Preferences.Instance.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "RowHeight")
                    RaisePropertyChanged("RowHeight");
            };

            SearchPredicates = DefaultSearchPredicates.Predicates;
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

        public RelayCommand SaveAsSmartSearchCommand { get; private set; }

        public string Query
        {
            get { return _query; }

            set
            {
                // Only a changed value runs a search; setting the same text again does nothing.
                if (_query != value)
                {
                    _query = value;
                    RaisePropertyChanged("Query");
                    ExecuteQuery();
                }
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
                if (_queryRunning != value)
                {
                    _queryRunning = value;
                    RaisePropertyChanged("QueryRunning");
                    // Cursor and NoSearchResultsFound are derived from _queryRunning, so they are
                    // notified with it.
                    RaisePropertyChanged("Cursor");

                    RaisePropertyChanged("NoSearchResultsFound");
                }
            }
        }

        public bool NoSearchResultsFound
        {
            // Example: a query returns no rows, so the flag is false, running is false and the
            // count is 0, giving true. A placeholder row counts here, which makes it false.
            get { return !_beforeFirstQuery && !_queryRunning && _results.Count == 0; }
        }

        public Cursor Cursor
        {
            get { return QueryRunning ? Cursors.Wait : Cursors.Arrow; }
        }

        public IDataGridItem SelectedFilegroup
        {
            get { return _selectedFilegroup; }
            set
            {
                _selectedFilegroup = value;
                // Runs on every set, including the same item again.
                _sidebarPageHandler.RenewSidebarPages(value);
                RaisePropertyChanged("SelectedFilegroup");
            }
        }

        public Visibility IsFilegroupSearchVisibility
        {
            get
            {
                // Song searches use the file fetcher rather than the filegroup one, so the
                // filegroup search controls are hidden for them.
                if (SearchTypeSelected == SearchType.MusicSong)
                    return Visibility.Hidden;

                return Visibility.Visible;
            }
        }

        public SearchType SearchTypeSelected
        {
            get { return _searchTypeSelected; }
            set
            {
                // There is no equality check, so picking the current type again re-runs the query.
                _searchTypeSelected = value;
                RaisePropertyChanged("IsFilegroupSearchVisibility");
                ExecuteQuery();
            }
        }

        public ObservableCollection<Page> SidebarPages { get { return _sidebarPageHandler.SidebarPages; } }
        
        public IList<PredicateEditor.Predicate> SearchPredicates { get; private set; }
        public IEnumerable<IDataGridItem> SelectedFilegroups { get; set; }
        
        private string SearchLanguage { get { return Preferences.Preferences.Instance.Language; } }

        private bool CanSaveAsSmartSearch()
        {
            return !String.IsNullOrEmpty(Query) && !QueryRunning && SearchTypeSelected != SearchType.MusicSong;
        }

        private void SaveAsSmartSearchExecute()
        {
            // General stays None, Video maps to Video, and both music types map to Music.
            Filegroup.MediaTypeEnum mediaType = Filegroup.MediaTypeEnum.None;
            switch (SearchTypeSelected)
            {
                case SearchType.Video:
                    mediaType = Filegroup.MediaTypeEnum.Video;
                    break;
                case SearchType.MusicSong:
                    mediaType = Filegroup.MediaTypeEnum.Music;
                    break;
                case SearchType.MusicAlbum:
                    mediaType = Filegroup.MediaTypeEnum.Music;
                    break;
            }

            // The query is passed for two parameters, and the predicates are sent both converted
            // and serialized.
            Messenger.Default.Send(new CreateSmartSearchMessage(
                Query,
                Query,
                mediaType,
                SearchLanguage,
                DefaultSearchPredicates.SearchPredicatesFromPredicateResults(_predicateResults),
                PredicateEditorResultEntry.Serialize(_predicateResults)));
        }

        private void ExecuteQuery()
        {
            // A null or empty query leaves the current results and _beforeFirstQuery untouched.
            if (String.IsNullOrEmpty(Query))
            {
                return;
            }

            _beforeFirstQuery = false;
            // Clearing raises ListChanged, so the filtered view empties before the fetch starts.
            _results.Clear();

            PerformSearch(SearchTypeSelected, Preferences.Preferences.Instance.InitialResultsCount);
        }

        private IResultFetcher GetResultFetcher(SearchType type)
        {
            // Song searches send only the query text; predicates, language and media type apply to
            // filegroup searches.
            if (type == SearchType.MusicSong)
            {
                return new FileResultFetcher(_kernel, new FileInputData(_query));
            }

            return new FilegroupResultFetcher(_kernel,
                new SearchInputData(
                    DefaultSearchPredicates.SearchPredicatesFromPredicateResults(_predicateResults),
                    _query,
                    SearchLanguage,
                    GetMediaType(type)));
        }

        /// <summary>
        /// MusicSong never reaches here because GetResultFetcher returns before calling this, so
        /// General and MusicSong give null.
        /// </summary>
        private static string GetMediaType(SearchType type)
        {
            switch (type)
            {
                case SearchType.Video:
                    return "video";
                case SearchType.MusicAlbum:
                    return "music";
                default:
                    return null;
            }
        }

        /// <summary>
        /// offset is where fetching resumes, resultToRemove is the placeholder row being replaced,
        /// and clickedLoadAll stops a new placeholder from being added.
        /// </summary>
        private void PerformSearch(SearchType type, int resultCount, int offset = 0, IDataGridItem resultToRemove = null, bool clickedLoadAll = false)
        {
            QueryRunning = true;
            _inlineErrorControlHandler.Clear();

            // Removed before the fetch, so the _results.Count passed below counts only real rows.
            if (resultToRemove != null)
                _results.Remove(resultToRemove);

            if (_resultFetcher != null)
                _resultFetcher.Cancel();

            _resultFetcher = GetResultFetcher(type);
            _resultFetcher.FetchError += OnError;
            // The handler captures this call's type and clickedLoadAll, so results are handled
            // with the settings that started the fetch.
            _resultFetcher.FetchedResults += delegate(object sender, FetchedResultsEventArgs args)
            {
                OnFetchedResults(type, args, clickedLoadAll);
            };

            _resultFetcher.FetchResults(
                offset, 
                resultCount,
                _results.Count);
        }

        private void OnFetchedResults(SearchType type, FetchedResultsEventArgs args, bool clickedLoadAll)
        {
            QueryRunning = false;
            _resultFetcher = null;

            // Change events are suppressed during the batch and one reset follows, so the filter
            // wrapper rebuilds once rather than once per row.
            _results.RaiseListChangedEvents = false;
            
            foreach (var result in args.Results)
            {
                _results.Add(result);
            }
            
            _results.RaiseListChangedEvents = true;

            _results.ResetBindings();

            if (args.MoreToLoad && !clickedLoadAll)
            {
                // Captured before the placeholder is added. Example: 50 rows give offset 50 for
                // the next page, and the placeholder is removed first.
                var count = _results.Count;
                var loadMoreItem = new MoreDataGridItem
                {
                    IsMoreRow = true,
                    NextLoadResultCount = Preferences.Preferences.Instance.ResultsCount
                };

                loadMoreItem.LoadMoreCommand = delegate
                {
                    PerformSearch(type, 
                        Preferences.Preferences.Instance.ResultsCount, 
                        count, 
                        loadMoreItem, 
                        false);
                };

                loadMoreItem.LoadAllCommand = delegate
                {
                    PerformSearch(type, 
                        Preferences.Preferences.Instance.AllResultsCount, 
                        count, 
                        loadMoreItem, 
                        true);
                };

                // This add raises its own ListChanged, which triggers another filter rebuild.
                _results.Add(loadMoreItem);
            }

            // Raised again because the notification from QueryRunning = false came before the rows
            // were added.
            RaisePropertyChanged("NoSearchResultsFound");
        }

        private void OnError(object sender, FetchErrorEventArgs args)
        {
            QueryRunning = false;
            _resultFetcher = null;

            // Retry calls ExecuteQuery, which clears the list and restarts at offset 0 with the
            // initial count.
            _inlineErrorControlHandler.SetError(
                Resources.Strings.ErrorOnSearching,
                ErrorString.Lookup(args.Response),
                args.Message,
                new RelayCommand(ExecuteQuery));
        }

        public void PredicatesChanged(IList<PredicateEditorResultEntry> results)
        {
            // With an empty query, the predicates are only stored, and they are used by the next
            // search.
            _predicateResults = results;

            ExecuteQuery();
        }
    }
}
