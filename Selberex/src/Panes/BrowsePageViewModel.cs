/*
 * Pages through filegroups for a fixed list of newsgroups fetched from a server. Changing
 * OnlyVideos, ServerSorting or CurrentPage reruns ExecuteBrowse. ExecuteBrowse clears the results,
 * builds a request from the current page, preferences and flags, and queues it on a
 * ProtocolConnection taken from the kernel. On success, base64-encoded JSON is decoded into
 * _results and MaxPages is recomputed; on failure, an inline error with a retry command is shown.
 * The grid reads _results through a filter wrapper that is refiltered whenever the filter raises
 * RefreshFilter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Selberex.Messages;
using Selberex.Models;
using Selberex.Resources;
using Selberex.Util;
using Selberex.Preferences;
using Selberex.Protocol;
using Selberex.Sidebar;
using Ninject;
using Newtonsoft.Json;
using System.Windows.Controls;


namespace Selberex.Panes
{
    public class BrowsePageViewModel : ViewModelBase, ISidebarProvider
    {
        public enum ServerSort
        {
            Best,
            Newest
        }

        /// <summary>
        /// Filtered view over _results, whose FilteredList is what ResultCollection hands to the
        /// grid.
        /// </summary>
        private readonly Util.FilterBindingListWrapper<FilegroupDataGridItem> _filteredResults;
        private readonly IKernel _kernel;
        /// <summary>
        /// Passed unchanged into every browse request.
        /// </summary>
        private readonly IList<string> _newsgroups;
        private readonly FilegroupFilterViewModel _filter = new FilegroupFilterViewModel();
        private readonly SortedBindingList<FilegroupDataGridItem> _results = new SortedBindingList<FilegroupDataGridItem>();
        private readonly InlineErrorControlHandler _inlineErrorControlHandler = new InlineErrorControlHandler();
        private readonly SidebarPageHandler _sidebarPageHandler = new SidebarPageHandler(App.Kernel);
        /// <summary>
        /// True from queueing a request until either of its callbacks runs.
        /// </summary>
        private bool _browsing;
        /// <summary>
        /// Zero-based page index, multiplied by BrowseMaxRows to give the request's start offset.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Set only from a successful response, so it stays 0 until the first page arrives.
        /// </summary>
        private long _maxPages;
        private bool _onlyVideos;
        private FilegroupDataGridItem _selectedFilegroup;
        private ServerSort _serverSorting;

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

        public SortedBindingList<FilegroupDataGridItem> ResultCollection
        {
            get { return _filteredResults.FilteredList; }
        }

        public string Name { get; private set; }
        public ObservableCollection<FilegroupDataGridItem> Results { get; private set; }
        public ICommand NextPageCommand { get; private set; }
        public ICommand PreviousPageCommand { get; private set; }

        public BrowsePageViewModel(IKernel kernel, string name, IList<string> newsgroups)
        {
            _kernel = kernel;
            _newsgroups = newsgroups;
            Name = name;
            // ServerSort's default value is Best, so this assignment hits the setter's equality
            // check and returns early, and no browse starts before the fields below are set.
            ServerSorting = ServerSort.Best;
            Results = new ObservableCollection<FilegroupDataGridItem>();

            _filteredResults = new FilterBindingListWrapper<FilegroupDataGridItem>(_results);

            // Each refresh rebuilds the predicate from the filter's current settings and reapplies
            // it to the wrapper.
            _filter.RefreshFilter += () => _filteredResults.Filter(_filter.IncludeItemDelegate());

            // Getters are passed rather than values, so the commands read whatever is selected at
            // the moment they run.
            CommonCommands = new CommonCommands(kernel, () => SelectedFilegroup, () => SelectedFilegroups);
            CopyrightPopup = new CopyrightPopup();

            NextPageCommand = new RelayCommand(GoToNextPage, CanGoToNextPage);
            PreviousPageCommand = new RelayCommand(GoToPreviousPage, CanGoToPreviousPage);

            // Only RowHeight changes in the shared preferences are forwarded, so bindings to
            // RowHeight update when it is changed elsewhere.
            Preferences.Preferences.Instance.PropertyChanged += ((sender, args) =>
                                                                     {
                                                                         if (args.PropertyName == "RowHeight")
                                                                         {
                                                                             RaisePropertyChanged("RowHeight");
                                                                         }
                                                                     });

            // Page 0 is requested as soon as the view model is built.
            ExecuteBrowse();
        }

        public int RowHeight
        {
            get { return Preferences.Preferences.Instance.RowHeight; }
            set
            {
                // The value lives in the shared preferences instance, not in this object.
                Preferences.Preferences.Instance.RowHeight = value;
                RaisePropertyChanged("RowHeight");
            }
        }

        public bool OnlyVideos
        {
            get { return _onlyVideos; }
            set
            {
                // Re-selecting the same value starts no new request.
                if (_onlyVideos == value)
                {
                    return;
                }
                _onlyVideos = value;
                RaisePropertyChanged("OnlyVideos");
                ExecuteBrowse();
            }
        }

        public ServerSort ServerSorting
        {
            get { return _serverSorting; }
            set
            {
                if (_serverSorting == value)
                {
                    return;
                }
                _serverSorting = value;
                RaisePropertyChanged("ServerSorting");
                ExecuteBrowse();
            }
        }

        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                // The setter does no range check; only the commands' CanExecute keeps the page
                // within 0 to MaxPages - 1.
                if (_currentPage == value)
                {
                    return;
                }
                _currentPage = value;
                RaisePropertyChanged("CurrentPage");
                // The next and previous commands reach the server only through this call.
                ExecuteBrowse();
            }
        }

        public long MaxPages
        {
            get { return _maxPages; }
            set
            {
                if (_maxPages == value)
                {
                    return;
                }
                _maxPages = value;
                RaisePropertyChanged("MaxPages");
                // LocalizedMaxPages is derived from MaxPages, so its change is announced too.
                RaisePropertyChanged("LocalizedMaxPages");
            }
        }

        public bool Browsing
        {
            get { return _browsing; }
            set
            {
                if (_browsing == value)
                {
                    return;
                }
                _browsing = value;
                RaisePropertyChanged("Browsing");
                // Cursor is derived from Browsing and must be refreshed with it.
                RaisePropertyChanged("Cursor");
            }
        }

        public Cursor Cursor
        {
            get { return Browsing ? Cursors.Wait : Cursors.Arrow; }
        }

        public string LocalizedMaxPages
        {
            get { return String.Format(Strings.BrowsePageViewModel_LocalizedMaxPages_of__0_, MaxPages); }
        }

        public FilegroupDataGridItem SelectedFilegroup
        {
            get { return _selectedFilegroup; }
            set
            {
                // There is no equality check here, so every assignment rebuilds the sidebar pages,
                // even for the same item.
                _selectedFilegroup = value;
                _sidebarPageHandler.RenewSidebarPages(value);
                RaisePropertyChanged("SelectedFilegroup");
            }
        }

        public ObservableCollection<Page> SidebarPages
        {
            get { return _sidebarPageHandler.SidebarPages; }
        }

        /// <summary>
        /// The page's code-behind sets this on every grid selection change.
        /// </summary>
        public IEnumerable<FilegroupDataGridItem> SelectedFilegroups { get; set; }

        private bool CanGoToPreviousPage()
        {
            return CurrentPage > 0;
        }

        /// <summary>
        /// With MaxPages 3, next is enabled on pages 0 and 1 and disabled on 2. Before any response
        /// MaxPages is 0, so 0 &lt; -1 is false and next stays disabled.
        /// </summary>
        private bool CanGoToNextPage()
        {
            // Pages are zero-based, so the last one is MaxPages - 1.
            return CurrentPage < MaxPages - 1;
        }

        private void GoToPreviousPage()
        {
            // Goes through the CurrentPage setter, which starts the browse for the new page.
            CurrentPage--;
        }

        private void GoToNextPage()
        {
            CurrentPage++;
        }

        private void ExecuteBrowse()
        {
            // Clearing before sending leaves the grid empty while the request is outstanding.
            _inlineErrorControlHandler.Clear();
            _results.Clear();

            ProtocolRequest request = BuildRequest();
            ProtocolConnection connection = _kernel.Get<ProtocolConnection>();
            Browsing = true;
            connection.QueueRequest(request,
                (response) =>
                {
                    // Reset before parsing, so the wait cursor ends even when the response cannot
                    // be read.
                    Browsing = false;

                    // The "raw" parameter carries base64 of UTF-8 JSON. A FormatException from bad
                    // base64 is thrown outside the try below and is not caught by the
                    // JsonException handler.
                    string rawResponse = Encoding.UTF8.GetString(Convert.FromBase64String(response.Parameter["raw"]));
                    RawSolrResponse msg;
                    try
                    {
                        msg = JsonConvert.DeserializeObject<RawSolrResponse>(rawResponse);
                    }
                    catch (JsonException e)
                    {
                        // A parse error is reported through the Messenger rather than inline,
                        // leaving the results empty and MaxPages unchanged.
                        Messenger.Default.Send(new ErrorMessage(Strings.SearchPageViewModel_AddFilegroupResults_JsonErrorTitle,
                                                                Strings.SearchPageViewModel_AddFilegroupResults_JsonErrorMessage,
                                                                e.Message));
                        return;
                    }
                    // Cleared again so that when several browses overlap, each response replaces
                    // the list instead of appending to the previous one.
                    _results.Clear();
                    // Per-item notifications are switched off during the bulk add, and
                    // ResetBindings then sends a single reset so bound views refresh once.
                    _results.RaiseListChangedEvents = false;
                    foreach (IDictionary<string, Newtonsoft.Json.Linq.JValue> doc in msg.Response.Docs)
                    {
                        var f = Filegroup.FromRawResponse(doc);
                        _results.Add(new FilegroupDataGridItem(f));
                    }
                    _results.RaiseListChangedEvents = true;
                    _results.ResetBindings();
                    // Integer division rounded up. For example, 250 results at 100 rows give 3
                    // pages, 200 give 2. BrowseMaxRows must not be zero, or this line throws.
                    MaxPages = (msg.Response.MaxCount + Preferences.Preferences.Instance.BrowseMaxRows - 1)/Preferences.Preferences.Instance.BrowseMaxRows;
                },
                (error, message, response) =>
                {
                    // The retry command reruns ExecuteBrowse with whatever page, sort and flags
                    // are current when it is clicked.
                    Browsing = false;
                    _inlineErrorControlHandler.SetError(Strings.ErrorOnBrowsing, ErrorString.Lookup(response), message,
                        new RelayCommand(ExecuteBrowse));
                },
                timeout: 300000
                );
        }

        private ProtocolRequest BuildRequest()
        {
            // Kept as long so the start offset is computed in long; page 2 with 100 rows gives
            // start 200.
            long maxRows = Preferences.Preferences.Instance.BrowseMaxRows;

            IDictionary<string, object> query = new Dictionary<string, object>
                                                    {
                                                        {"newsgroups", _newsgroups},
                                                        {"start", CurrentPage*maxRows},
                                                        {"rows", maxRows},
                                                        {"language", Preferences.Preferences.Instance.Language},
                                                        {"raw", true}
                                                    };

            // Best adds no sort key to the request at all.
            if (ServerSorting == ServerSort.Newest)
            {
                query.Add("sort", "date desc");
            }
            // The media type key is only sent when OnlyVideos is set.
            if (OnlyVideos)
            {
                query.Add("media_type", "video");
            }

            return new ProtocolRequest("browse", "browse_filegroups", query, ProtocolRequest.RequestPriority.PriorityHigh);
        }
    }

    /// <summary>
    /// Maps a protocol response's status to the localized detail text shown with a browse error.
    /// </summary>
    class ErrorString
    {
        public static string Lookup(ProtocolResponse response)
        {
            // A null response yields the generic failure text.
            if (response == null)
            {
                return Strings.ProtocolStatus_FailureMessage;
            }
            switch(response.Status)
            {
                case ProtocolResponse.ProtocolStatus.Failure:
                case ProtocolResponse.ProtocolStatus.Exception:
                case ProtocolResponse.ProtocolStatus.MethodNotFound:
                    return Strings.ProtocolStatus_FailureMessage;
                case ProtocolResponse.ProtocolStatus.Success:
                    // Success, and any status not listed here, falls through to an empty string.
                    return "";
                case ProtocolResponse.ProtocolStatus.NoInternetConnection:
                    return Strings.ProtocolStatus_NoInternetConnectionMessage;
                case ProtocolResponse.ProtocolStatus.AuthorizationFailure:
                case ProtocolResponse.ProtocolStatus.NoCurrentUserSet:
                    return Strings.ProtocolStatus_AuthFailure;
            }
            return "";
        }
    }
}
