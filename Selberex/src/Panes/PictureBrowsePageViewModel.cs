/*
 * Backs a WPF page that lists newsgroups and shows picture thumbnails for the chosen group one
 * page at a time. Newsgroups are requested once from the constructor and shown through a filtered
 * collection view. Choosing a group or changing CurrentPage runs ExecuteSearch, which queues a
 * thumbnail request whose reply or error later fills Thumbnails, MaxPages or the inline error.
 * Loading is shared by both requests and drives the cursor and the empty-result flag. The page
 * commands are enabled from SelectedNewsgroup, CurrentPage and MaxPages, and the download command
 * downloads every selected thumbnail.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Selberex.Download;
using Selberex.Preferences;
using Selberex.Protocol;
using Selberex.Resources;
using Selberex.Util;
using Ninject;
using System;

namespace Selberex.Panes
{
    /// <summary>
    /// A newsgroup as listed on the page: RealName is the name used in requests and for equality,
    /// and DisplayName is the shorter text shown to the user.
    /// </summary>
    public class Newsgroup
    {
        #region Ctor/Initialization

        public Newsgroup(string realName, string displayName)
        {
            DisplayName = displayName;
            RealName = realName;
        }

        #endregion

        #region Public Properties

        public string DisplayName { get; private set; }
        public string RealName { get; private set; }

        #endregion


        #region Object overrides

        #region Public Methods

        /// <summary>
        /// Two newsgroups are equal when their RealName strings match; DisplayName plays no part,
        /// so the same group with another abbreviation still compares equal.
        /// </summary>
        public bool Equals(Newsgroup other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.RealName, RealName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so an instance of a derived class never equals a
            // Newsgroup.
            if (obj.GetType() != typeof(Newsgroup)) return false;
            return Equals((Newsgroup)obj);
        }

        public override int GetHashCode()
        {
            // Hashes only RealName, which keeps it consistent with Equals; a null RealName hashes
            // to 0.
            return (RealName == null ? 0 : RealName.GetHashCode());
        }

        public static bool operator ==(Newsgroup left, Newsgroup right)
        {
            // object.Equals returns true for two nulls and false for one null before it calls the
            // virtual Equals, so these operators never throw on null operands.
            return Equals(left, right);
        }

        public static bool operator !=(Newsgroup left, Newsgroup right)
        {
            return !Equals(left, right);
        }

        #endregion

        #endregion

    }

    public class PictureBrowsePageViewModel : ViewModelBase
    {
        #region Public Properties

        public InlineErrorControlHandler InlineErrorControlHandler
        {
            get { return _inlineErrorControlHandler; }
        }

        #endregion

        private readonly CollectionViewSource _newsgroupSource = new CollectionViewSource();
        /// <summary>
        /// The full newsgroup list; the UI binds to Newsgroups, the filtered view over it, not to
        /// this collection.
        /// </summary>
        private readonly ObservableCollection<Newsgroup> _newsgroups = new ObservableCollection<Newsgroup>();
        private readonly ObservableCollection<ThumbnailImage> _thumbnails = new ObservableCollection<ThumbnailImage>();

        private readonly InlineErrorControlHandler _inlineErrorControlHandler = new InlineErrorControlHandler();

        #region Private Fields

        private readonly IKernel _kernel;
        /// <summary>
        /// Connection of the thumbnail request in flight, kept so that a new search can cancel it
        /// first.
        /// </summary>
        private ProtocolConnection _connection;
        private int _currentPage;
        private bool _loading;
        private long _maxPages;

        private string _newsgroupFilter;

        private Newsgroup _selectedNewsgroup;
        private ObservableCollection<ThumbnailImage> _selectedThumbnails = new ObservableCollection<ThumbnailImage>();

        #endregion

        #region Ctor/Initialization

        public PictureBrowsePageViewModel(IKernel kernel)
        {
            _kernel = kernel;

            _newsgroupSource.Source = _newsgroups;
            // Refresh on the view runs this filter again for every newsgroup.
            _newsgroupSource.Filter += OnNewsgroupFilter;
            NextPageCommand = new RelayCommand(GoToNextPage, CanGoToNextPage);
            PreviousPageCommand = new RelayCommand(GoToPreviousPage, CanGoToPreviousPage);
            DownloadPicturesCommand = new RelayCommand(DownloadSelectedPictures, () => _selectedThumbnails != null && _selectedThumbnails.Count > 0);

            // CommandManager.InvalidateRequerySuggested makes WPF call the commands' CanExecute
            // again, so the download button follows the selection count. The handler is attached
            // only to the collection held now; a replacement through the setter raises the requery
            // itself.
            SelectedThumbnails.CollectionChanged += (sender, e) => CommandManager.InvalidateRequerySuggested();

            LoadNewsgroups();
        }

        #endregion

        #region Public Properties

        public string NewsgroupFilter
        {
            get { return _newsgroupFilter; }
            set
            {
                _newsgroupFilter = value;
                // The view does not watch this string, so it is refreshed here to apply the new
                // filter.
                Newsgroups.Refresh();
            }
        }

        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                // The guard keeps a repeated value from starting a second identical search.
                if (_currentPage == value) return;

                _currentPage = value;
                RaisePropertyChanged("CurrentPage");

                // Setting the page is what loads it: the value is set and raised before the search
                // starts, so the search reads the new page.
                ExecuteSearch();
            }
        }

        public long MaxPages
        {
            get { return _maxPages; }
            set
            {
                if (_maxPages == value) return;

                _maxPages = value;
                RaisePropertyChanged("MaxPages");
                RaisePropertyChanged("LocalizedMaxPages");
            }
        }

        public ObservableCollection<ThumbnailImage> SelectedThumbnails
        {
            get { return _selectedThumbnails; }
            set
            {
                _selectedThumbnails = value;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                RaisePropertyChanged("Loading");
                // Cursor and NoResultsFound are computed from Loading, so bindings to them are
                // told to read again.
                RaisePropertyChanged("Cursor");
                RaisePropertyChanged("NoResultsFound");
            }
        }

        public bool NoResultsFound
        { 
            get
            {
                // True only after a search for a selected group has finished with no thumbnails,
                // so the message is not shown before any group is chosen or while loading.
                return !Loading && Thumbnails.Count == 0 && SelectedNewsgroup != null ;
            }
        }

        public string LocalizedMaxPages
        {
            get { return String.Format(Strings.BrowsePageViewModel_LocalizedMaxPages_of__0_, MaxPages); }
        }

        public Cursor Cursor
        {
            get
            {
                if (!Loading)
                    return Cursors.Arrow;
                return Cursors.Wait;
            }
        }

        #endregion

        #region Commands

        public ICommand NextPageCommand { get; private set; }
        public ICommand PreviousPageCommand { get; private set; }
        public ICommand DownloadPicturesCommand { get; private set; }

        #endregion

        #region Collections

        public ObservableCollection<ThumbnailImage> Thumbnails
        {
            get { return _thumbnails; }
        }

        public ICollectionView Newsgroups
        {
            get { return _newsgroupSource.View; }
        }

        public Newsgroup SelectedNewsgroup
        {
            get { return _selectedNewsgroup; }
            set
            {
                _selectedNewsgroup = value;
                // A new group is searched from its first page.
                _currentPage = 0;
                RaisePropertyChanged("CurrentPage");
                ExecuteSearch();
                RaisePropertyChanged("NoResultsFound");
                RaisePropertyChanged("SelectedNewsgroup");                
            }
        }

        #endregion

        #region Private Methods

        private void OnNewsgroupFilter(object sender, FilterEventArgs e)
        {
            var newsgroup = (Newsgroup) e.Item;
            // Contains matches RealName case-sensitively; a null filter shows every group.
            e.Accepted = NewsgroupFilter == null || newsgroup.RealName.Contains(NewsgroupFilter);
        }

        private void ExecuteSearch()
        {
            // Without a group there is nothing to search; paging commands are disabled in this
            // state as well.
            if (SelectedNewsgroup == null) return;

            Loading = true;

            _inlineErrorControlHandler.Clear();

            Thumbnails.Clear();

            // Only one thumbnail request is kept: the earlier connection is cancelled and dropped
            // before a new one is taken from the kernel.
            if (_connection != null)
            {
                _connection.Cancel();
                _connection = null;
            }

            var parameters = new Dictionary<string, object>();
            parameters["newsgroup"] = SelectedNewsgroup.RealName;
            parameters["rows"] = Preferences.Preferences.Instance.PictureMaxRow;
            // Pages are zero-based and start is an item offset: with 50 rows per page, page 2
            // starts at item 100.
            parameters["start"] = Preferences.Preferences.Instance.PictureMaxRow*CurrentPage;

            var request = new ProtocolRequest("thumbnail", "request_picture_thumbnails", parameters, ProtocolRequest.RequestPriority.PriorityHigh);

            _connection = _kernel.Get<ProtocolConnection>();
            _connection.QueueRequest(request, OnThumbnailGet, OnError, 300000);
        }

        private void OnThumbnailGet(ProtocolResponse response)
        {
            Loading = false;

            // Integer division rounded up: 120 results at 50 rows give 3; exactly 100 give 2.
            MaxPages = (response.Parameter["max_results"] + Preferences.Preferences.Instance.PictureMaxRow - 1)/Preferences.Preferences.Instance.PictureMaxRow;

            // Each entry is read dynamically from the response dictionary and needs title, id and
            // size keys.
            foreach (dynamic thumbnail in response.Parameter["thumbnails"]) {
                string title = thumbnail["title"];
                string id = thumbnail["id"];
                long size = thumbnail["size"];
                Thumbnails.Add(new ThumbnailImage(title, id, size));
            }

            // Adding thumbnails does not notify this computed property, and Loading = false raised
            // it while the list was still empty, so it is raised again here.
            RaisePropertyChanged("NoResultsFound");
        }

        private void OnError(ProtocolConnection.ProtocolConnectionError error, string message, ProtocolResponse response)
        {
            Loading = false;

            // The retry command reruns ExecuteSearch, which reads the group and page current at
            // the time of the retry.
            _inlineErrorControlHandler.SetError(Strings.ErrorOnBrowsing, ErrorString.Lookup(response), message, new RelayCommand(ExecuteSearch));
        }


        private void LoadNewsgroups()
        {
            Loading = true;

            var request = new ProtocolRequest("browse", "request_newsgroups", new Dictionary<string, object>() { { "only_picture", true } }, ProtocolRequest.RequestPriority.PriorityNormal);

            // This connection stays local and is not stored in _connection, so a thumbnail search
            // never cancels the newsgroup request.
            var connection = _kernel.Get<ProtocolConnection>();
            connection.QueueRequest(request, response =>
                                                 {
                                                     Loading = false;

                                                     foreach (dynamic newsgroup in response.Parameter["newsgroups"])
                                                     {
                                                         var name = (string)newsgroup["name"];
                                                         // The full name is kept for requests, equality and
                                                         // filtering; only the abbreviated name is shown.
                                                         _newsgroups.Add(new Newsgroup(name, StringUtil.AbbreviateNewsgroup(name)));
                                                     }
                                                 }, (error, message, response) => Loading = false, 300 * 1000);
        }

        private void DownloadSelectedPictures()
        {
            // Queues one download per selected thumbnail, each with its own id, title and size and
            // the "Images" category.
            foreach (var image in SelectedThumbnails)
            {
                _kernel.Get<IDownloadService>().DownloadFile(image.Id, image.Title, "Images", image.Size, false, true, true, null);
            }
        }

        private bool CanGoToPreviousPage()
        {
            return SelectedNewsgroup != null && CurrentPage > 0;
        }

        private bool CanGoToNextPage()
        {
            // Pages are zero-based, so the last one is MaxPages - 1.
            return SelectedNewsgroup != null && CurrentPage < MaxPages - 1;
        }

        private void GoToPreviousPage()
        {
            CurrentPage -= 1;
        }

        private void GoToNextPage()
        {
            CurrentPage += 1;
        }

        #endregion
    }
}
