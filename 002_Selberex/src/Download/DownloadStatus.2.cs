using System.Collections.ObjectModel;
using System.ComponentModel;
using System;
using Selberex.Models;

namespace Selberex.Download
{
    public delegate void DownloadEventHandler(object sender, DownloadEventArgs e);

    /// <summary>
    /// Reports queue state changes through events; Start presumably begins observation, while
    /// TriggerUpdate forces a refresh.
    /// </summary>
    public interface IDownloadStatus : INotifyPropertyChanged
    {
        event DownloadEventHandler DownloadStarted;
        event DownloadEventHandler DownloadStateChanged;
        event DownloadEventHandler DownloadFinished;
        event DownloadEventHandler DownloadUpdated;
        event DownloadEventHandler DownloadRemoved;
        /// <summary>
        /// SomeDownloadRunning and NoDownloadsRunning report moves between having and not having an
        /// active download.
        /// </summary>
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
        /// <summary>
        /// Zero means the queue is not stopped, so an unset value reads as running.
        /// </summary>
        NotStopped = 0,
        UserRequested,
        InternetUnavailable,
        NoUserAccount,
        NntpError,
        NoQuotaLeft,
        OtherSeriousError
    }
}
