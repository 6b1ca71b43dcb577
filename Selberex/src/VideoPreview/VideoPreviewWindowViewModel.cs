/*
 * Drives the video preview window. On construction it requests a thumbnail and starts a download
 * of the filegroup into a temporary location, then follows that download through status events.
 * Progress runs in four equal steps (resolving message ids, resolving files, downloading,
 * post-processing), and the download step fills by transferred bytes. When the download finishes,
 * the folder is sent to the server for categorization and the window closes. The response then
 * either starts the player with the folder's video files or posts an error. _downloadId ties these
 * together: the start callback sets it, every status handler filters on it, the cancel command is
 * enabled by it, and it decides whether closing the window removes the download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Selberex.Download;
using Selberex.Messages;
using Selberex.Models;
using Selberex.Protocol;
using Selberex.Thumbnails;
using Selberex.Util;
using Ninject;

namespace Selberex.VideoPreview {
    /// <summary>
    ///     Logic for the preview overview.
    ///     <para>
    ///         Start: Starts a preview download of the selected filegroup. It then displays a
    ///         loading widget and a progress bar. After the download has finished the folder is categorized
    ///         by the server and the preview player is started
    ///     </para>
    /// </summary>
    class VideoPreviewWindowViewModel : ViewModelBase {
        /// <summary>
        /// Four steps of 0.25 each, so Progress runs from 0 to 1.
        /// </summary>
        private const int Steps = 4;
        private const double StepPercent = 1.0 / Steps;

        private Visibility _thumbnailVisibility = Visibility.Collapsed;
        /// <summary>
        /// Null until SuccessCallback stores the id, and null again once the download finishes or
        /// is removed.
        /// </summary>
        private Nullable<long> _downloadId;
        private double _progress;
        private string _statusDetailText;
        private string _statusText;
        private ImageSource _thumbnail;

        public VideoPreviewWindowViewModel(IKernel kernel, Filegroup filegroup, VideoPreviewWindow videoPreviewWindow) {
            Kernel = kernel;
            Filegroup = filegroup;
            VideoPreviewWindow = videoPreviewWindow;
            // Closing the window for any reason removes a download that is still tracked.
            VideoPreviewWindow.Closing += (d, e) => RemoveDownload();

            // CancelAllowed is the can-execute check, so the command stays disabled until an id is
            // known.
            CancelCommand = new RelayCommand(AbortAndClose, CancelAllowed);

            // The thumbnail request is independent of the download and is made first.
            MaybeLoadThumbnail();
            StartVideoPreview();
        }

        private IKernel Kernel { get; set; }
        public Filegroup Filegroup { get; set; }
        public VideoPreviewWindow VideoPreviewWindow { get; set; }

        public string StatusText {
            get { return _statusText; }
            private set {
                _statusText = value;
                RaisePropertyChanged("StatusText");
            }
        }

        public double Progress {
            get { return _progress; }
            private set {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        public string StatusDetailText {
            get { return _statusDetailText; }
            set {
                _statusDetailText = value;
                RaisePropertyChanged("StatusDetailText");
            }
        }

        public RelayCommand CancelCommand { get; private set; }

        private void RemoveDownload() {
            if (_downloadId != null) {
                // The download is removed without a user notice; the id is cleared so later calls,
                // such as the Closing handler after AbortAndClose, do nothing.
                Kernel.Get<IDownloadService>().RemoveDownload((long)_downloadId, notifyUser: false);
                _downloadId = null;
            }
        }

        /// <summary>
        /// True only after the start callback has delivered an id and before finish or removal
        /// clear it.
        /// </summary>
        private bool CancelAllowed() {
            if (_downloadId == null) {
                return false;
            }

            return true;
        }

        private void AbortAndClose() {
            RemoveDownload();
            VideoPreviewWindow.Close();
        }

        private void StartVideoPreview() {
            IDownloadStatus downloadStatus = Kernel.Get<IDownloadStatus>();
            // Handlers are attached to all download events; each one ignores events for other
            // downloads and any event that arrives before the id is stored.
            downloadStatus.DownloadFinished += DownloadStatusOnDownloadFinished;
            downloadStatus.DownloadStateChanged += DownloadStatusOnDownloadStateChanged;
            downloadStatus.DownloadUpdated += DownloadStatusOnDownloadUpdated;

            // The outcome, and the id of the new download, arrive through SuccessCallback.
            Kernel.Get<IDownloadService>().DownloadFilegroup(Filegroup.Id, intoTmp: true, videoPreview: true,
                successCallback: SuccessCallback);
            StatusText = Resources.Strings.VideoPreviewWindowViewModel_StartingDownloadMessage;
            Progress = 0;
        }

        private void SuccessCallback(bool success, Nullable<long> downloadId) {
            // A false result and a missing id are both treated as failure. Since _downloadId is
            // still null, the Closing handler removes nothing.
            if (!success || downloadId == null) {
                TryLaterError(Resources.Strings.VideoPreviewWindowViewModel_FailureStartingDownload);
                VideoPreviewWindow.Close();
                return;
            }

            _downloadId = downloadId;
            // Makes WPF re-query CanExecute, so the cancel command becomes enabled now that an id
            // exists.
            CommandManager.InvalidateRequerySuggested();
        }

        private void DownloadStatusOnDownloadUpdated(object sender, DownloadEventArgs downloadEventArgs) {
            // Only events for the download this window started are handled.
            if (downloadEventArgs.Download.Id != _downloadId || _downloadId == null) {
                return;
            }

            if (downloadEventArgs.Download.Status == Models.Download.State.Download) {
                // Fills the third step by transferred fraction. For example, 30 of 120 bytes gives
                // 0.5 + 0.25 × 0.25 = 0.5625. With TotalSizeBytes of 0, the double division yields
                // NaN or infinity, and that value is stored as is.
                Progress = StepPercent * 2 + StepPercent *
                                             (downloadEventArgs.Download.TransferredSizeBytes /
                                              (double)downloadEventArgs.Download.TotalSizeBytes);
                StatusDetailText = downloadEventArgs.Download.FormatDownloadProgress(mode: FormatMode.FormatModeShort);
            } else if (downloadEventArgs.Download.Status == Models.Download.State.PostProcess) {
                // A fixed point halfway through the last step, 0.875.
                Progress = 3.5 * StepPercent;
            }
        }

        private void DownloadStatusOnDownloadStateChanged(object sender, DownloadEventArgs downloadEventArgs) {
            if (downloadEventArgs.Download.Id != _downloadId || _downloadId == null) {
                return;
            }

            // The detail text is cleared on every state change; only download updates fill it
            // again.
            StatusDetailText = "";
            switch (downloadEventArgs.Download.Status) {
                case Models.Download.State.ResolveMessageIds:
                    StatusText = Resources.Strings.VideoPreviewWindowViewModel_DownloadStatusOnDownloadStateChanged_Preparing;
                    // ResolveMessageIds sets 0.25, ResolveFiles 0.5 and PostProcess 0.75. Download
                    // leaves Progress to the update handler, and any other state changes only the
                    // detail text.
                    Progress = StepPercent;
                    break;
                case Models.Download.State.ResolveFiles:
                    StatusText = Resources.Strings.VideoPreviewWindowViewModel_DownloadStatusOnDownloadStateChanged_Preparing;
                    Progress = 2 * StepPercent;
                    break;
                case Models.Download.State.Download:
                    StatusText = Resources.Strings.VideoPreviewWindowViewModel_DownloadStatusOnDownloadStateChanged_Downloading;
                    break;
                case Models.Download.State.PostProcess:
                    StatusText = Resources.Strings.VideoPreviewWindowViewModel_DownloadStatusOnDownloadStateChanged_Extracting;
                    Progress = 3 * StepPercent;
                    break;
            }
        }

        private void DownloadStatusOnDownloadFinished(object sender, DownloadEventArgs downloadEventArgs) {
            if (downloadEventArgs.Download.Id != _downloadId || _downloadId == null) {
                return;
            }

            // Progress reaches 1.0.
            Progress = 4 * StepPercent;
            // The finished download is kept, with its files, for the categorize request and the
            // player; clearing the id keeps the Closing handler from removing it.
            _downloadId = null;

            ProtocolConnection protocolConnection = Kernel.Get<ProtocolConnection>();
            // Asks the server to categorize the download directory at normal priority. 300000 is
            // passed unchanged as the final argument.
            protocolConnection.QueueRequest(new ProtocolRequest("library", "categorize_folder",
                new Dictionary<string, dynamic>() {
                    {"folder", downloadEventArgs.Download.DownloadDirectory}
                }, ProtocolRequest.RequestPriority.PriorityNormal),
                (response) => CategorizedFolder(response),
                (error, message, response) => FailureOnCategorize(error, message, response),
                300000
                );

            // The window closes right after queuing. The response handlers run later, report
            // through Messenger, and still call Close themselves.
            VideoPreviewWindow.Close();
        }

        private void FailureOnCategorize(ProtocolConnection.ProtocolConnectionError error, string message, ProtocolResponse response) {
            // Error message
            TryLaterError(message);

            // Close the window
            VideoPreviewWindow.Close();
        }

        private void CategorizedFolder(ProtocolResponse response) {
            // A true "empty" flag means there is nothing to play.
            if (response.Parameter["empty"]) {
                NoVideoFoundError();
                VideoPreviewWindow.Close();
                return;
            }

            var files = new List<LibraryFile>();
            // Each element of "files" is converted with LibraryFile.FromResponse before filtering.
            foreach (var file in response.Parameter["files"]) {
                files.Add(LibraryFile.FromResponse(file));
            }

            // Only Video-typed files are kept. For example, a folder with one video and two images
            // yields one filename.
            var filenames = files.Where(file => file.Type == MediaType.Video).Select(file => file.Filename).ToList();

            // A folder with files but no video gets the same error as an empty one.
            if (filenames.Count == 0) {
                NoVideoFoundError();
                VideoPreviewWindow.Close();
                return;
            }

            // Player failures that arrive as MediaPlayerException are posted as an error carrying
            // the inner exception's message. The window closes either way.
            try {
                // Start the player
                Util.MediaPlayer.Start(Util.MediaPlayer.PlayerMode.StartWithVLC, Util.MediaPlayer.Mode.Broken, filenames);
            } catch (MediaPlayerException ex) {
                Messenger.Default.Send(new ErrorMessage(Resources.Strings.MediaPlayerExecuteCommandGenerator_GenerateCommand_Title, Resources.Strings.MediaPlayerExecuteCommandGenerator_Message, ex.InnerException.Message));
            }

            VideoPreviewWindow.Close();
        }

        /// <summary>
        /// Posts an error with the shared title and try-later text, putting the given details in
        /// the third field.
        /// </summary>
        private void TryLaterError(string details) {
            Messenger.Default.Send(new ErrorMessage(Resources.Strings.VideoPreviewWindowViewModel_TryLaterError_Title,
                Resources.Strings.VideoPreviewWindowViewModel_TryLaterError_Message, details));
        }

        private void NoVideoFoundError() {
            // Uses the same title as TryLaterError, with no details.
            Messenger.Default.Send(new ErrorMessage(Resources.Strings.VideoPreviewWindowViewModel_TryLaterError_Title,
                Resources.Strings.VideoPreviewWindowViewModel_NoVideoFoundError_Message, null));
        }

        public Visibility ThumbnailVisibility {
            get { return _thumbnailVisibility; }
            private set {
                _thumbnailVisibility = value;
                RaisePropertyChanged("ThumbnailVisibility");
            }
        }

        public ImageSource Thumbnail {
            get { return _thumbnail; }
            private set {
                _thumbnail = value;
                RaisePropertyChanged("Thumbnail");
            }
        }

        /// <summary>
        ///     Starts the thumbnail download callback.
        /// </summary>
        private void MaybeLoadThumbnail() {
            // The thumbnail request is keyed by the filegroup id and made on every construction.
            Kernel.Get<IThumbnailService>().GetThumbnailInfo(Filegroup.Id, ThumbnailCallback);
        }

        private void ThumbnailCallback(ThumbnailInfo info) {
            // A null result leaves the thumbnail collapsed.
            if (info == null)
                return;

            // The thumbnail is shown only when at least one mini image exists. The first one is
            // used, and visibility switches from Collapsed to Visible.
            if (info.Count(ThumbnailInfo.Size.Mini) > 0) {
                Thumbnail = new BitmapImage(info[ThumbnailInfo.Size.Mini, 0]);
                ThumbnailVisibility = Visibility.Visible;
            }
        }
    }
}
