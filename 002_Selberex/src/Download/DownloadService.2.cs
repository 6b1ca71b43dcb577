using System.Collections.Generic;
using Selberex.Models;
using Selberex.Protocol;

namespace Selberex.Download
{
    /// <summary>
    /// downloadId may be null, since a failed queue attempt has no id to report.
    /// </summary>
    public delegate void DownloadServiceQueueDownloadSuccessType(bool success, long? downloadId);
    public delegate void DownloadServiceSuccessType(bool success);

    interface IDownloadService
    {
        /// <summary>
        /// intoTmp and videoPreview are off by default, so a plain call queues a normal download.
        /// </summary>
        void DownloadFilegroup(string filegroupId, bool intoTmp = false, bool videoPreview = false, DownloadServiceQueueDownloadSuccessType successCallback = null);
        /// <summary>
        /// notifyUser defaults to true, while onTop and intoTmp default to false.
        /// </summary>
        void DownloadFile(string fileId, string subject, string directory, long size, bool intoTmp = false, bool onTop = false, bool notifyUser = true, DownloadServiceQueueDownloadSuccessType successCallback = null);
        void ClearFinished(DownloadServiceSuccessType successCallback = null);
        void PauseAll(DownloadServiceSuccessType successCallback = null);
        void ResumeAll(DownloadServiceSuccessType successCallback = null);
        void ResumeDownload(long downloadId, DownloadServiceSuccessType successCallback = null);
        void PauseDownload(long downloadId, DownloadServiceSuccessType successCallback = null);
        void RemoveDownload(long downloadId, bool notifyUser = true, DownloadServiceSuccessType successCallback = null);
        /// <summary>
        /// onlyDownloadThese picks a subset of the NZB's entries by index.
        /// </summary>
        void DownloadNzb(byte[] nzbData, string title, IList<int> onlyDownloadThese, DownloadServiceQueueDownloadSuccessType successCallback = null);
        void MoveDownloadToIndex(Selberex.Models.Download download, int index);
    }
}
