using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Selberex.Download;
using Selberex.Preferences;
using Selberex.Protocol;
using Selberex.Resources;
using Selberex.Util;
using Ninject;

namespace Selberex.Panes
{
    /// <summary>
    /// Represents a view/model for a picture search page.
    /// </summary>
    public class PictureSearchPageViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The view binds to this one readonly instance, so each search clears and refills it
        /// instead of replacing it.
        /// </summary>
        private readonly ObservableCollection<ThumbnailImage> _thumbnails =
            new ObservableCollection<ThumbnailImage>();

        private readonly IKernel _kernel;
        private ObservableCollection<ThumbnailImage> _selectedThumbnails = new ObservableCollection<ThumbnailImage>();

        // ReSharper disable once InconsistentNaming
        private readonly InlineErrorControlHandler _inlineErrorControlHandler = new InlineErrorControlHandler();

        private ProtocolConnection _connection;
        private int _currentPage;
        private bool _loading;
        private long _maxPages;
        private string _searchTerm;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PictureSearchPageViewModel"/> class.
        /// </summary>
        /// <param name="kernel">The kernel.</param>
        public PictureSearchPageViewModel(IKernel kernel)
        {
            _kernel = kernel;
            NextPageCommand = new RelayCommand(GoToNextPage, CanGoToNextPage);
            PreviousPageCommand = new RelayCommand(GoToPreviousPage, CanGoToPreviousPage);
            // Downloading is enabled only while at least one thumbnail is selected.
            DownloadPicturesCommand = new RelayCommand(DownloadSelectedPictures, () => _selectedThumbnails != null && _selectedThumbnails.Count > 0);
            // This handler is attached to the collection present at construction. The
            // SelectedThumbnails setter raises the requery itself when the collection is replaced.
            SelectedThumbnails.CollectionChanged += (d,e) => CommandManager.InvalidateRequerySuggested();
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the inline error control handler.
        /// </summary>
        /// <value>The inline error control handler.</value>
        public InlineErrorControlHandler InlineErrorControlHandler
        {
            get
            {
                return _inlineErrorControlHandler;
            }
        }

        /// <summary>
        /// Gets or sets the search term.
        /// </summary>
        /// <value>The search term.</value>
        public string SearchTerm
        {
            get
            {
                return _searchTerm;
            }
            set
            {
                // Every assignment starts a new search from the first page, even if the term has
                // not changed. NoResultsFound is raised after the search has set Loading, so it
                // reads false until a response arrives.
                _searchTerm = value;
                _currentPage = 0;
                RaisePropertyChanged("CurrentPage");
                ExecuteSearch();
                RaisePropertyChanged("NoResultsFound");
                RaisePropertyChanged("SearchTerm");
            }
        }

        /// <summary>
        /// Gets or sets the current page.
        /// </summary>
        /// <value>The current page.</value>
        public int CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                // Without this guard, a binding writing back the same page number would start a
                // duplicate search.
                if (_currentPage == value)
                {
                    return;
                }
                _currentPage = value;
                // The change is raised before the search so the page box shows the new number
                // while loading.
                RaisePropertyChanged("CurrentPage");
                ExecuteSearch();
            }
        }

        /// <summary>
        /// Gets or sets the max pages.
        /// </summary>
        /// <value>The max pages.</value>
        public long MaxPages
        {
            get
            {
                return _maxPages;
            }
            set
            {
                // Skipping unchanged values avoids reformatting LocalizedMaxPages for nothing.
                if (_maxPages == value)
                {
                    return;
                }
                _maxPages = value;
                RaisePropertyChanged("MaxPages");
                RaisePropertyChanged("LocalizedMaxPages");
            }
        }

        /// <summary>
        /// Gets or sets the selected thumbnails.
        /// </summary>
        /// <value>The selected thumbnails.</value>
        public ObservableCollection<ThumbnailImage> SelectedThumbnails
        {
            get
            {
                return _selectedThumbnails;
            }
            set
            {
                _selectedThumbnails = value;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is loading.
        /// </summary>
        /// <value><c>true</c> if this instance is loading; otherwise, <c>false</c>.</value>
        public bool Loading
        {
            get
            {
                return _loading;
            }
            set
            {
                // Cursor and NoResultsFound are both derived from Loading, so they are raised
                // together with it.
                _loading = value;
                RaisePropertyChanged("Loading");
                RaisePropertyChanged("Cursor");
                RaisePropertyChanged("NoResultsFound");
            }
        }

        /// <summary>
        /// Gets a localized version of the maximum pages.
        /// </summary>
        /// <value>The localized max pages.</value>
        public string LocalizedMaxPages
        {
            get
            {
                return String.Format(Strings.BrowsePageViewModel_LocalizedMaxPages_of__0_, MaxPages);
            }
        }

        /// <summary>
        /// Gets the cursor.
        /// </summary>
        /// <value>The cursor.</value>
        public Cursor Cursor
        {
            get
            {
                if (Loading)
                {
                    return Cursors.Wait;
                }
                return Cursors.Arrow;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [no results found].
        /// </summary>
        /// <value><c>true</c> if [no results found]; otherwise, <c>false</c>.</value>
        public bool NoResultsFound
        {
            get
            {
                // An empty term is not reported as "no results"; the state only appears after a
                // finished search for a real term.
                return !Loading && Thumbnails.Count == 0 && !string.IsNullOrEmpty(SearchTerm);
            }
        }

        /// <summary>
        /// Gets the next page command.
        /// </summary>
        /// <value>The next page command.</value>
        public ICommand NextPageCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the previous page command.
        /// </summary>
        /// <value>The previous page command.</value>
        public ICommand PreviousPageCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the download pictures command.
        /// </summary>
        /// <value>The download pictures command.</value>
        public ICommand DownloadPicturesCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the thumbnails.
        /// </summary>
        /// <value>The thumbnails.</value>
        public ObservableCollection<ThumbnailImage> Thumbnails
        {
            get
            {
                return _thumbnails;
            }
        }
        #endregion Properties

        #region Functions

        /// <summary>
        /// Executes the search.
        /// </summary>
        private void ExecuteSearch()
        {
            // Loading is set first so the wait cursor shows at once. Any earlier connection is
            // cancelled so a late reply to an old query cannot add thumbnails to the new results.
            Loading = true;
            _inlineErrorControlHandler.Clear();
            Thumbnails.Clear();
            if (_connection != null)
            {
                _connection.Cancel();
                _connection = null;
            }

            // Pages are zero-based. With PictureMaxRow 20 and CurrentPage 3, the request asks for
            // rows 60 to 79.
            var arguments = new System.Collections.Generic.Dictionary<string, object>
                                 {
                                     {"query", SearchTerm},
                                     {"rows", Preferences.Preferences.Instance.PictureMaxRow},
                                     {"start", Preferences.Preferences.Instance.PictureMaxRow * CurrentPage}
                                 };

            var request = new ProtocolRequest("thumbnail", "request_picture_thumbnails_query", arguments,
                                               ProtocolRequest.RequestPriority.PriorityHigh);
            _connection = _kernel.Get<ProtocolConnection>();
            // A new connection is resolved for every search so it can be cancelled on its own by
            // the next search.
            _connection.QueueRequest(request, OnThumbnailGet, OnError, 300000);
        }

        /// <summary>
        /// Called when a thumbnail is downloaded.
        /// </summary>
        /// <param name="response">The response.</param>
        private void OnThumbnailGet(ProtocolResponse response)
        {
            Loading = false;

            // The response values are dynamic, so their types are fixed by what the server sends.
            var maxResults = response.Parameter["max_results"];
            // This gives the last zero-based page index, the page count rounded up less one. With
            // integer values, 100 results at 20 rows give 4, and 101 give 5.
            MaxPages = (((maxResults + Preferences.Preferences.Instance.PictureMaxRow - 1) / Preferences.Preferences.Instance.PictureMaxRow) - 1);

            // Each field is converted implicitly at runtime. A missing or differently typed field
            // throws here, after Loading has already been cleared.
            foreach (dynamic thumbnail in response.Parameter["thumbnails"])
            {
                string title = thumbnail["title"];
                string id = thumbnail["id"];
                long size = thumbnail["size"];
                Thumbnails.Add(new ThumbnailImage(title, id, size));
            }

            RaisePropertyChanged("NoResultsFound");
        }

        /// <summary>
        /// Called when an error has occurred
        /// </summary>
        /// <param name="error">The type of error.</param>
        /// <param name="message">Verbose message string.</param>
        /// <param name="response">The protocol response sent by the server.</param>
        private void OnError(ProtocolConnection.ProtocolConnectionError error, string message, ProtocolResponse response)
        {
            Loading = false;
            // The retry command re-runs ExecuteSearch with whatever term and page are current when
            // it is clicked.
            _inlineErrorControlHandler.SetError(Strings.ErrorOnSearching, ErrorString.Lookup(response), message, new RelayCommand(ExecuteSearch));
        }

        /// <summary>
        /// Downloads the selected pictures.
        /// </summary>
        private void DownloadSelectedPictures()
        {
            // Each selected thumbnail gets its own download request, using the service resolved
            // from the kernel on every pass.
            foreach (var thumbnail in SelectedThumbnails)
            {
                _kernel.Get<IDownloadService>().DownloadFile(thumbnail.Id, thumbnail.Title, "Images",
                                                             thumbnail.Size, false, true, true, null);
            }
        }

        /// <summary>
        /// Determines whether this instance [can go to previous page] the specified search term.
        /// </summary>
        /// <returns><c>true</c> if this instance [can go to previous page] the specified search term; otherwise, <c>false</c>.</returns>
        private bool CanGoToPreviousPage()
        {
            // Page 0 is the first page, so there is nothing before it.
            return !string.IsNullOrWhiteSpace(SearchTerm) && CurrentPage > 0;
        }

        /// <summary>
        /// Determines whether this instance [can go to next page] the specified search term.
        /// </summary>
        /// <returns><c>true</c> if this instance [can go to next page] the specified search term; otherwise, <c>false</c>.</returns>
        private bool CanGoToNextPage()
        {
            // Moving forward is allowed while CurrentPage is before MaxPages, the last page index.
            return !string.IsNullOrWhiteSpace(SearchTerm) && CurrentPage < MaxPages;
        }

        /// <summary>
        /// Goes to the previous page.
        /// </summary>
        private void GoToPreviousPage()
        {
            // The CurrentPage setter starts the search for the new page.
            CurrentPage--;
        }

        /// <summary>
        /// Goes to the next page.
        /// </summary>
        private void GoToNextPage()
        {
            // The CurrentPage setter starts the search for the new page.
            CurrentPage++;
        }
        #endregion
    }
}
