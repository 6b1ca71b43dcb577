/*
 * Keeps an ordered local list of downloads in step with a backend by polling it on a dispatcher
 * timer, and raises events as downloads start, change, finish or disappear. Start begins polling
 * every 2000 ms. Each tick queues a status request, and its response is parsed, merged into the
 * observable collection by Id and then used to pick the next poll interval: 300 ms while any
 * download runs, 2000 ms when stopped for lack of internet or quota, and otherwise a countdown
 * that stops the timer. The list keeps runnable downloads ahead of finished ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.ObjectModel;
using log4net;
using Selberex.Messages;
using Selberex.Models;
using Selberex.Protocol;
using Ninject;
using System.Windows.Threading;

namespace Selberex.Download
{
    /// <summary>
    /// Polls the backend for download status and provides events for the ui when stuff has changed.
    /// </summary>
    public class DownloadStatus : IDownloadStatus, INotifyPropertyChanged
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (DownloadStatus));
        /// <summary>
        /// Number of idle responses in a row that stop polling: every StartUpdatingWithInterval
        /// call resets the counter to this value, and StopUpdating counts it down.
        /// </summary>
        private const int MaxStopUpdatingIterations = 20;

        /// <summary>
        /// Only the kernel constructor sets this; TriggerUpdate resolves a ProtocolConnection from
        /// it on every poll.
        /// </summary>
        private readonly IKernel _kernel;

        public DownloadStatus(IKernel kernel)
        {
            _kernel = kernel;
        }

        public DownloadStatus()
        {
        }

        /// <summary>
        /// Items are matched to backend data by Id; runnable downloads come first and finished ones
        /// are kept at the end (see InsertPosition and MarkDownloadFinshed).
        /// </summary>
        private readonly ObservableCollection<Models.Download> _downloads = new ObservableCollection<Models.Download>();

        private DispatcherTimer _updateTimer;

        private int _numberOfRunnableDownloads;

        /// <summary>
        /// Set when a DownloadStarted event is raised and cleared when that download finishes; a
        /// newly seen running download only raises DownloadStarted while this is null.
        /// </summary>
        private Models.Download _runningDownload;

        private int _stopUpdatingCounter;

        /// <summary>
        /// The backend's integer "stop_reason" is cast straight to this enum, so the numeric values
        /// must match what the backend sends.
        /// </summary>
        public enum StopReasonType
        {
            NotStopped = 0,
            UserRequested = 1,
            InternetUnavailable = 2,
            NoUserAccount = 3,
            NntpError = 4,
            NoQuotaLeft = 5,
            OtherSeriousError = 6
        }

        private StopReasonType _stopReason;

        /// <summary>
        /// Index of the last download that is not Finished, or -1 for an empty list or one with
        /// only finished items. For statuses [Running, Paused, Finished] it returns 1.
        /// </summary>
        private int LastRunnableDownloadPosition
        {
            get
            {
                int lastIndex = -1;
                for (int i = 0; i < _downloads.Count; i++)
                {
                    if (_downloads[i].RunStatus != Models.Download.RunState.Finished)
                        lastIndex = i;
                }

                return lastIndex;
            }
        }

        public int NumberOfRunnableDownloads
        {
            get { return _numberOfRunnableDownloads; }
            set
            {
                // Skipping equal values means PropertyChanged fires only on a real change in the
                // count.
                if (_numberOfRunnableDownloads == value)
                    return;
                _numberOfRunnableDownloads = value;
                OnPropertyChanged("NumberOfRunnableDownloads");
            }
        }

        public StopReasonType StopReason
        {
            get { return _stopReason; }
        }

        public ObservableCollection<Models.Download> Downloads
        {
            get { return _downloads; }
        }

        public event DownloadEventHandler DownloadStarted;
        public event DownloadEventHandler DownloadStateChanged;
        public event DownloadEventHandler DownloadFinished;
        public event DownloadEventHandler DownloadRemoved;
        public event EventHandler SomeDownloadRunning;
        public event EventHandler NoDownloadsRunning;
        public event EventHandler AllDownloadsStoppedReasonChanged;
        public event DownloadEventHandler DownloadUpdated;

        public void Start()
        {
            // Because the timer starts out null, this always builds a new timer and raises
            // SomeDownloadRunning.
            StartUpdatingWithInterval(2000);
        }

        public void TriggerUpdate()
        {
            ProtocolConnection connection = _kernel.Get<ProtocolConnection>();
            // The response goes to OnRequestDownloadStatus and failures go to OnFailure, which
            // only logs, so a failed poll leaves the timer and its interval as they were.
            connection.QueueRequest(new ProtocolRequest("download", "request_download_status", null, ProtocolRequest.RequestPriority.PriorityNormal),
                OnRequestDownloadStatus, OnFailure, 300000);
        }

        public void MoveDownload(Models.Download download, int queuePosition)
        {
            // The target is clamped to the last runnable index, computed before removal, so a
            // download cannot be moved into the finished tail. With runnable items at 0 to 2 and
            // finished ones at 3 and 4, a request for 4 becomes 2. With no runnable items there is
            // no clamp, and Insert throws if the position exceeds the count left after removal.
            if (LastRunnableDownloadPosition != -1 && queuePosition > LastRunnableDownloadPosition)
                queuePosition = LastRunnableDownloadPosition;

            _downloads.Remove(download);
            _downloads.Insert(queuePosition, download);
        }

        private void OnDownloadStarted(DownloadEventArgs e)
        {
            DownloadEventHandler handler = DownloadStarted;
            if (handler != null) handler(this, e);
        }

        private void OnDownloadStateChanged(DownloadEventArgs e)
        {
            DownloadEventHandler handler = DownloadStateChanged;
            if (handler != null) handler(this, e);
        }

        private void OnDownloadFinished(DownloadEventArgs e)
        {
            DownloadEventHandler handler = DownloadFinished;
            if (handler != null) handler(this, e);
            // The message also goes out through the MVVM Light default messenger, so receivers
            // that never subscribed to this instance still hear of the finish.
            Messenger.Default.Send(new DownloadFinishedMessage(e.Download));
        }

        private void OnSomeDownloadRunning(EventArgs e)
        {
            EventHandler handler = SomeDownloadRunning;
            if (handler != null) handler(this, e);
        }

        private void OnNoDownloadsRunning(EventArgs e)
        {
            EventHandler handler = NoDownloadsRunning;
            if (handler != null) handler(this, e);
        }

        private void OnAllDownloadsStoppedReasonChanged(EventArgs e)
        {
            EventHandler handler = AllDownloadsStoppedReasonChanged;
            if (handler != null) handler(this, e);
        }

        private void OnUpdateTimerElapsed(object sender, EventArgs eventArgs)
        {
            TriggerUpdate();
        }

        /// <summary>
        /// The download list is merged before the stop reason is read. As a result, the interval
        /// chosen in UpdateDownloads uses the stop reason from the previous response. The change
        /// event fires only when the reason differs.
        /// </summary>
        private void OnRequestDownloadStatus(ProtocolResponse response)
        {
            List<Models.Download> downloads = new List<Models.Download>();
            
            foreach (var updatedDownload in response.Parameter["downloads"])
            {
                downloads.Add(Models.Download.FromResponse(updatedDownload));
            }

            UpdateDownloads(downloads);

            StopReasonType stopReason = (StopReasonType) response.Parameter["stop_reason"];
            if (stopReason != _stopReason)
            {
                _stopReason = stopReason;
                OnAllDownloadsStoppedReasonChanged(new EventArgs());
            }
        }

        public void OnDownloadUpdated(DownloadEventArgs e)
        {
            DownloadEventHandler handler = DownloadUpdated;
            if (handler != null) handler(this, e);
        }

        public void OnDownloadRemoved(DownloadEventArgs e)
        {
            DownloadEventHandler handler = DownloadRemoved;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// The countdown is reset on every call, even when the timer already runs at the wanted
        /// interval. This keeps polling alive while downloads run or the stop reason calls for
        /// retries.
        /// </summary>
        private void StartUpdatingWithInterval(int intervalMs)
        {
            _stopUpdatingCounter = MaxStopUpdatingIterations;

            // If we're still running with the wanted interval, do nothing.
            if (_updateTimer != null && _updateTimer.IsEnabled)
                if (_updateTimer.Interval.Equals(TimeSpan.FromMilliseconds(intervalMs)))
                    return;

            // Stop updating if we already are using wrong interval.
            if (_updateTimer != null)
            {
                _updateTimer.Stop();
                _updateTimer = null;
            }

            // A changed interval replaces the timer, and SomeDownloadRunning is raised again, for
            // example when switching from 300 to 2000 ms. Ticks run on the dispatcher of the
            // thread that calls this.
            _updateTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(intervalMs),
                DispatcherPriority.Normal, OnUpdateTimerElapsed, System.Windows.Threading.Dispatcher.CurrentDispatcher);
            _updateTimer.Start();
            OnSomeDownloadRunning(new EventArgs());
        }

        /// <summary>
        /// After the countdown reaches zero, the first call stops the timer and raises
        /// NoDownloadsRunning. Later calls return early because the timer is null. For example,
        /// once the last running download ends at the 300 ms interval, it takes 20 idle responses
        /// before the timer stops.
        /// </summary>
        private void StopUpdating()
        {
            _stopUpdatingCounter--;
            if (_stopUpdatingCounter > 0)
                return;

            if (_updateTimer == null)
                return;

            _updateTimer.Stop();
            _updateTimer = null;
            OnNoDownloadsRunning(new EventArgs());
        }

        private void UpdateDownloadWithDownload(Models.Download updatedDownload)
        {
            // Merge the updated download with current.

            Models.Download currentDownload = _downloads.FirstOrDefault(download => download.Id == updatedDownload.Id);
            // A parsed download whose Id is not in the list is ignored here.
            if (currentDownload == null)
                return;

            bool hasInterestingStatusChanged = updatedDownload.RunStatus != currentDownload.RunStatus ||
                                               updatedDownload.Status != currentDownload.Status ||
                                               updatedDownload.PostProcessingStatus !=
                                               currentDownload.PostProcessingStatus;

            // The transitions are judged against the listed copy's old RunStatus, so this must run
            // before CopyFrom overwrites it.
            if (updatedDownload.RunStatus == Models.Download.RunState.Finished && currentDownload.RunStatus != Models.Download.RunState.Finished)
                // Download just finished.
                MarkDownloadFinshed(updatedDownload);
            else if (updatedDownload.RunStatus == Models.Download.RunState.Running && currentDownload.RunStatus != Models.Download.RunState.Running)
                // Download just started.
                MarkDownloadRunning(updatedDownload);

            // The new state is copied onto the existing instance rather than replacing it, so
            // objects already bound to the UI keep their identity. IndexOf is looked up after any
            // move made by MarkDownloadFinshed.
            _downloads[_downloads.IndexOf(currentDownload)].CopyFrom(updatedDownload);

            // DownloadUpdated fires on every merge and carries the listed instance.
            // DownloadStateChanged carries the parsed copy and fires only when RunStatus, Status
            // or PostProcessingStatus changed.
            OnDownloadUpdated(new DownloadEventArgs(currentDownload));
            if (hasInterestingStatusChanged)
                OnDownloadStateChanged(new DownloadEventArgs(updatedDownload));
        }

        private void UpdateDownloads(ICollection<Models.Download> downloads)
        {
            int runnableDownloads = 0;

            // Only Paused and Running downloads count as runnable. An empty response leaves the
            // count at 0, and the removal pass below then empties the list.
            foreach (Models.Download download in downloads)
            {
                // Keep a count of how many downloads are in the queue.
                if (download.RunStatus == Models.Download.RunState.Paused ||
                    download.RunStatus == Models.Download.RunState.Running)
                    runnableDownloads++;

                bool existsAlready = _downloads.Any(x => x.Id == download.Id);
                if (!existsAlready)
                {
                    // Add this download at the correct position.
                    int insertAt = InsertPosition(download);
                    _downloads.Insert(insertAt, download);

                    // A newly seen running download raises DownloadStarted only if no running
                    // download is being tracked.
                    if (_runningDownload == null && download.RunStatus == Models.Download.RunState.Running)
                        MarkDownloadRunning(download);
                }
                else
                    UpdateDownloadWithDownload(download);
            }

            NumberOfRunnableDownloads = runnableDownloads;

            // The list is built with ToList before anything is removed, because removing items
            // while enumerating _downloads would invalidate the enumeration.
            List<Models.Download> downloadsToRemove = (from x in _downloads
                where !downloads.Any(y => y.Id == x.Id)
                select x).ToList();

            foreach (Models.Download downloadToRemove in downloadsToRemove)
            {
                // Handlers are told before the item leaves the collection.
                OnDownloadRemoved(new DownloadEventArgs(downloadToRemove));
                _downloads.Remove(downloadToRemove);
            }

            // The interval is chosen from the merged list, after removals.
            bool anyDownloadsRunning = _downloads.Any(download => download.RunStatus == Models.Download.RunState.Running);
            if (anyDownloadsRunning)
                StartUpdatingWithInterval(300);
            else if (_stopReason == StopReasonType.InternetUnavailable || _stopReason == StopReasonType.NoQuotaLeft)
                StartUpdatingWithInterval(2000);
            else
                StopUpdating();
        }

        // Handles error in every request to the backend.
        private void OnFailure(ProtocolConnection.ProtocolConnectionError error, string message,
            ProtocolResponse response)
        {
            Logger.Error(string.Format("Failed to fetch download status: {0} {1} {2}", error, message, response));
        }

        /// <summary>
        /// Finished downloads go to the end. Other downloads go to index 0 when there is no
        /// runnable one, or else just after the last runnable one. For [Running, Finished], a new
        /// Paused download lands at 1.
        /// </summary>
        private int InsertPosition(Models.Download download)
        {
            if (download.RunStatus == Models.Download.RunState.Finished)
                return _downloads.Count;

            int lastRunnableDownloadPosition = LastRunnableDownloadPosition;
            if (lastRunnableDownloadPosition == -1)
                return 0;

            return lastRunnableDownloadPosition + 1;
        }

        /// <summary>
        /// Moves the item to the end of the list so finished downloads stay after all runnable
        /// ones. The item passed in is the freshly parsed copy, not the instance held in the list,
        /// so the listed item is found by Download equality and moved itself; the caller then
        /// copies the new state onto it.
        /// </summary>
        private void MarkDownloadFinshed(Models.Download download)
        {
            Models.Download listedDownload = _downloads[_downloads.IndexOf(download)];
            _downloads.Remove(listedDownload);
            _downloads.Add(listedDownload);
            OnDownloadFinished(new DownloadEventArgs(download));

            // Compared by Download equality, since the tracked item may be a different instance
            // from the freshly parsed one.
            if (_runningDownload != null && _runningDownload.Equals(download))
                _runningDownload = null;
        }

        private void MarkDownloadRunning(Models.Download download)
        {
            OnDownloadStarted(new DownloadEventArgs(download));
            // The tracked download is the parsed copy passed in, not the listed instance.
            _runningDownload = download;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public delegate void DownloadEventHandler(object sender, DownloadEventArgs e);

    public interface IDownloadStatus : INotifyPropertyChanged
    {
        event DownloadEventHandler DownloadStarted;
        event DownloadEventHandler DownloadStateChanged;
        event DownloadEventHandler DownloadFinished;
        event DownloadEventHandler DownloadUpdated;
        event DownloadEventHandler DownloadRemoved;
        event EventHandler SomeDownloadRunning;
        event EventHandler NoDownloadsRunning;
        event EventHandler AllDownloadsStoppedReasonChanged;

        ObservableCollection<Selberex.Models.Download> Downloads { get; }
        int NumberOfRunnableDownloads { get; }

        DownloadStatus.StopReasonType StopReason { get; }
        void Start();
        void TriggerUpdate();
        void MoveDownload(Selberex.Models.Download download, int queuePosition);
    }

    public enum AllStoppedReason
    {
        NotStopped = 0,
        UserRequested,
        InternetUnavailable,
        NoUserAccount,
        NntpError,
        NoQuotaLeft,
        OtherSeriousError
    }
}
