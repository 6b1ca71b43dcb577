namespace Selberex.NFO {
    using System;
    using System.IO;
    using System.Text;

    using GalaSoft.MvvmLight;

    using Selberex.Resources;
    using System.Linq;
    using Selberex.Download;
    using Ninject;

    /// <summary>
    /// Shows the text of an NFO file, either read from a local path or downloaded by file id and
    /// read once the download finishes.
    /// </summary>
    public class NfoPageViewModel : ViewModelBase {

        #region Class members

        /// <summary>
        /// Kernel used for dependency injection
        /// </summary>
        private readonly IKernel _kernel;

        /// <summary>
        /// NFO file id
        /// </summary>
        private readonly string _nfoFileId;

        /// <summary>
        /// Id of the download containing the NFO file
        /// </summary>
        private long _downloadId;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor that sets the action to be used when pressing the back button
        /// </summary>
        /// <param name="kernel">Kernel to use for dependency injection</param>
        /// <param name="nfoFileId">NFO file id to download</param>
        /// <param name="closeAction">Action that will be invoked when closing this page</param>
        public NfoPageViewModel(IKernel kernel, string nfoFileId, Action closeAction) {

            _kernel = kernel;
            _nfoFileId = nfoFileId;

            Loading = true;
            CloseAction = closeAction;

            // The handler is attached before the download starts so a fast finish is not missed;
            // it is detached in DownloadFinished.
            _kernel.Get<IDownloadStatus>().DownloadFinished += DownloadFinished;
            // The id is stored only on success; until then _downloadId stays 0 and finished events
            // for other downloads are ignored unless one also has id 0.
            _kernel.Get<IDownloadService>().DownloadFile(_nfoFileId, "NFO File", 
                                                         string.Format("{0}", _nfoFileId), 250, true, true, false,
                                                         (success, downloadId) => { if (success) _downloadId = downloadId.Value; });
        }

        /// <summary>
        /// Constructor that sets the action to be used when pressing the back button
        /// </summary>
        /// <param name="filename">NFO file path</param>
        /// <param name="closeAction">Action that will be invoked when closing this page</param>
        public NfoPageViewModel(string filename, Action closeAction) {

            Loading = false;
            CloseAction = closeAction;
           
            try {
                // The file is read in code page 437, the encoding of NFO art.
                NFOContent = File.ReadAllText(filename, CodePagesEncodingProvider.Instance.GetEncoding(437));
            }
            catch (Exception) {
                // Any read failure, such as a missing file or denied access, shows the failure
                // text instead of throwing from the constructor.
                NFOContent = Strings.NfoPageViewModel_NfoPageViewModel_NfoFileOpenFailure;
            }
        }

        #endregion

        #region View model binding

        /// <summary>
        /// Gets title to display in window
        /// </summary>
        public string Title {
            get { return Strings.NfoPageViewModel_Title_NFO_File; }
        }

        /// <summary>
        /// Backing field for property NFOContent
        /// </summary>
        private string _nfoContent;

        /// <summary>
        /// Get or set content of NFO file to display
        /// </summary>
        public string NFOContent {
            get {
                return _nfoContent;
            }
            set {
                _nfoContent = value;
                RaisePropertyChanged("NFOContent");
            }
        }

        /// <summary>
        /// Backing field for property Loading
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Gets or sets whether an NFO file is loading
        /// </summary>
        public bool Loading {
            get {
                return _loading;
            }
            set {
                _loading = value;
                RaisePropertyChanged("Loading");
            }
        }

        /// <summary>
        /// Action to use when closing this page
        /// </summary>
        public Action CloseAction { get; private set; }
        #endregion

        #region Download finish handlers

        /// <summary>
        /// NFO file download finished. Finds the nfo file (if there is one) and shows its content.
        /// </summary>
        private void DownloadFinished(object sender, DownloadEventArgs e) {

            // Wait for correct id
            if (e.Download.Id != _downloadId)
                return;

            // Only the event whose download id matches the one this page started gets past the
            // check above.
            Loading = false;

            // Remove event handler
            _kernel.Get<IDownloadStatus>().DownloadFinished -= DownloadFinished;

            // Remove download
            _kernel.Get<IDownloadService>().RemoveDownload(_downloadId, false);
            // Resetting the id keeps Unloaded from removing the same download a second time.
            _downloadId = 0;

            // Check that there wasn't an error
            if (e.Download.Error.Value != 0) {
                NFOContent = Strings.NfoPageViewModel_NfoPageViewModel_NfoFileOpenFailure;
                return;
            }

            // If listing the directory fails, nfoFile stays null and the "no NFO file found" text
            // is shown.
            string nfoFile = null;
            try {

                // Find the nfo file
                nfoFile = Directory.GetFiles(e.Download.DownloadDirectory).FirstOrDefault(file => file.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".nfo", StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception) {
            }

            // The first file ending in ".txt" or ".nfo", in any case, is used and read in code page
            // 437; a read failure here is not caught.
            NFOContent = string.IsNullOrEmpty(nfoFile) ? Strings.NfoPageViewModel_DownloadFinished_NoNfoFileFound : File.ReadAllText(nfoFile, CodePagesEncodingProvider.Instance.GetEncoding(437));
        }

        /// <summary>
        /// Cancel any ongoing download
        /// </summary>
        public void Unloaded() {

            // The page is gone, so the status service no longer needs to call it. A page read
            // from a file has no kernel and never subscribed.
            if (_kernel != null)
                _kernel.Get<IDownloadStatus>().DownloadFinished -= DownloadFinished;

            // A value of 0 means no download is running, either because none started yet or
            // because it has already finished and been removed.
            if (_downloadId <= 0)
                return;

            _kernel.Get<IDownloadService>().RemoveDownload(_downloadId, false);
            _downloadId = 0;
        }

        #endregion
    }
}
