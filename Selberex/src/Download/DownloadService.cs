/*
 * Sends download-queue commands to a remote service and reflects each outcome in the UI. Every
 * method builds a ProtocolRequest for the "download" module with a command name and a parameter
 * dictionary. It resolves a ProtocolConnection from the Ninject kernel and queues the request with
 * a success handler and an error handler. Both handlers end by asking the kernel's IDownloadStatus
 * to refresh, so the local view is refreshed whether or not the command succeeded. Methods that
 * add downloads hand the caller the server's download_id through a callback, and several also push
 * short LCD messages through the MVVM Light messenger.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using Selberex.Messages;
using Selberex.Models;
using Selberex.Protocol;
using Selberex.Resources;
using Ninject;

namespace Selberex.Download
{
    /// <summary>
    /// Nothing is cached between calls: each public method resolves a fresh connection and status
    /// service from the kernel when it runs. So calls have no ordering requirement among
    /// themselves, and results arrive only through the queued handlers, after the method has
    /// returned.
    /// </summary>
    public class DownloadService : IDownloadService
    {
        /// <summary>
        /// One logger is shared by every instance, and most methods log which command they are
        /// triggering before queuing it.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DownloadService));
        /// <summary>
        /// The kernel is the only state this service holds, and every method resolves
        /// ProtocolConnection and IDownloadStatus through it.
        /// </summary>
        private readonly IKernel _kernel;

        public DownloadService(IKernel kernel)
        {
            _kernel = kernel;
        }
        public DownloadService()
        {
        }

        /// <summary>
        /// Queues a whole filegroup for download. If successCallback is given, it receives true and
        /// the server's download_id on success, or false and null on failure. The LCD message is
        /// sent in both outcomes.
        /// </summary>
        public virtual void DownloadFilegroup(string filegroupId, bool intoTmp, bool videoPreview = false, DownloadServiceQueueDownloadSuccessType successCallback = null)
        {
            Logger.Info(String.Format("Triggering download of filegroup {0}", filegroupId));
            var connection = _kernel.Get<ProtocolConnection>();

            // queue_on_top takes the value of videoPreview, so a preview request also asks to be
            // placed at the head of the queue. An ordinary filegroup download sends false for both
            // keys.
            var request = new ProtocolRequest("download", "queue_filegroup", new Dictionary<string, object>
                                                                                  {
                                                                                      { "filegroup_id", filegroupId },
                                                                                      { "video_preview", videoPreview },
                                                                                      { "download_into_tmp", intoTmp },
                                                                                      { "queue_on_top", videoPreview }
                                                                                  }, ProtocolRequest.RequestPriority.PriorityHigh);
            // The success handler runs the caller's callback first, then posts the LCD message and
            // refreshes the status. So a callback sees the id before the status view has been
            // asked to reload.
            connection.QueueRequest(request, response =>
            {
                if (successCallback != null)
                {
                    // The download id is read from the response's "download_id" parameter and
                    // passed straight to the caller. This handler does not check whether the key
                    // is present.
                    successCallback(true, response.Parameter["download_id"]);
                }
                Messenger.Default.Send(new PushLCDMessageMessage(Strings.DownloadService_Added_Download));
                _kernel.Get<IDownloadStatus>().TriggerUpdate();
            }, (d, e, i) =>
            {
                Messenger.Default.Send(new PushLCDMessageMessage(Strings.DownloadService_Failed_to_Add_Download));
                if (successCallback != null)
                {
                    successCallback(false, null);
                }
                _kernel.Get<IDownloadStatus>().TriggerUpdate();
            });
        }

        /// <summary>
        /// Queues a single file with its subject and size. Unlike the filegroup variant, the caller
        /// chooses queue_on_top directly. notifyUser controls whether LCD messages are shown, but
        /// the callback and the status refresh run regardless.
        /// </summary>
        public virtual void DownloadFile(string fileId, string subject, string directory, long size, bool intoTmp = false, bool onTop = false, bool notifyUser = true, DownloadServiceQueueDownloadSuccessType successCallback = null)
        {
            Logger.InfoFormat("Triggering download of file {0}", fileId);
            // size is sent as a long, so file sizes above the 32-bit range are carried unchanged
            // in the request.
            var args = new Dictionary<string, object> {
                {"file_id", fileId},
                {"subject", subject},
                {"size", size},
                {"download_into_tmp", intoTmp},
                {"queue_on_top", onTop}
            };
            // The directory key is added only when a non-empty value is given. For example,
            // passing null or "" sends five keys, while passing a folder name sends six.
            if(!string.IsNullOrEmpty(directory))
            {
                args["directory"] = directory;
            }

            var request = new ProtocolRequest("download",
                                              "queue_file", args,
                                              ProtocolRequest.RequestPriority.PriorityHigh);

            // Here the connection is resolved after the request is built, which has no effect on
            // the outcome because the request does not depend on it.
            var connection = _kernel.Get<ProtocolConnection>();
            connection.QueueRequest(request, response =>
                {
                    if (successCallback != null)
                    {
                        successCallback(true, response.Parameter["download_id"]);
                    }
                    // With notifyUser false, a caller can queue many files silently and still
                    // learn each result through successCallback.
                    if (notifyUser)
                    {
                        Messenger.Default.Send(new PushLCDMessageMessage(Strings.DownloadService_Added_Download));
                    }
                    _kernel.Get<IDownloadStatus>().TriggerUpdate();
                }, (d, e, i) =>
                    {
                        if (notifyUser)
                        {
                            Messenger.Default.Send(new PushLCDMessageMessage(Strings.DownloadService_Failed_to_Add_Download));
                        }
                        if (successCallback != null)
                        {
                            successCallback(false, null);
                        }
                        _kernel.Get<IDownloadStatus>().TriggerUpdate();
                    });
        }

        /// <summary>
        /// Queues the contents of an NZB file supplied as raw bytes. onlyDownloadThese is passed
        /// through untouched as the "only_download_selected" parameter. Unlike the other queue
        /// methods, this one writes no log line before sending.
        /// </summary>
        public virtual void DownloadNzb(byte[] nzbData, string title, IList<int> onlyDownloadThese, DownloadServiceQueueDownloadSuccessType successCallback = null)
        {
            // The bytes are Base64-encoded so they can travel as a text parameter. Each 3 input
            // bytes become 4 characters, so a 3-byte array yields a 4-character string and 4 bytes
            // yield 8 characters with padding. Convert.ToBase64String throws on a null array,
            // before any request is built.
            var b64 = Convert.ToBase64String(nzbData);

            // This is the only request here sent at normal priority, so other commands queued at
            // high priority may be handled ahead of it.
            var request = new ProtocolRequest("download",
                                              "queue_nzb_file", new Dictionary<string, object> {
                                                  {"title", title},
                                                  {"nzb_data", b64},
                                                  {"only_download_selected", onlyDownloadThese}
                                              },
                                              ProtocolRequest.RequestPriority.PriorityNormal);

            var connection = _kernel.Get<ProtocolConnection>();
            connection.QueueRequest(request, response =>
            {
                if (successCallback != null)
                {
                    successCallback(true, response.Parameter["download_id"]);
                }
                Messenger.Default.Send(new PushLCDMessageMessage(Strings.DownloadService_Added_Download));
                _kernel.Get<IDownloadStatus>().TriggerUpdate();
            },
            (d, e, i) =>
            {
                Messenger.Default.Send(new PushLCDMessageMessage(Strings.DownloadService_Failed_to_Add_Download));
                if (successCallback != null)
                {
                    successCallback(false, null);
                }
                _kernel.Get<IDownloadStatus>().TriggerUpdate();
            });
        }

        /// <summary>
        /// Reorders a download optimistically. The local status list is changed first so the UI
        /// moves at once, and the server is then told the new position.
        /// </summary>
        public void MoveDownloadToIndex(Models.Download download, int index)
        {
            // Immediately update our local copy
            _kernel.Get<IDownloadStatus>().MoveDownload(download, index);

            // The same index is sent to the server as queue_position. For example, moving a
            // download to index 0 asks the server to place it first.
            var request = new ProtocolRequest("download",
                                              "set_download_queue_position",
                                              new Dictionary<string, object> {
                                                  {"download_id", download.Id},
                                                  {"queue_position", index}
                                              },
                                              ProtocolRequest.RequestPriority.PriorityHigh);

            var connection = _kernel.Get<ProtocolConnection>();
            // Both outcomes trigger a refresh, so if the server rejects the move, the next update
            // replaces the locally moved order with the server's order. This method takes no
            // callback and shows no LCD message.
            connection.QueueRequest(request, response => _kernel.Get<IDownloadStatus>().TriggerUpdate(), (error, message, response) => _kernel.Get<IDownloadStatus>().TriggerUpdate());
        }

        /// <summary>
        /// Asks the server to drop every finished download. The callback only receives true or
        /// false, because no id comes back.
        /// </summary>
        public virtual void ClearFinished(DownloadServiceSuccessType successCallback = null)
        {
            Logger.Info("Clearing Finished Downloads");
            var connection = _kernel.Get<ProtocolConnection>();
            // The command carries no parameters, so null is passed in place of a dictionary.
            connection.QueueRequest(new ProtocolRequest("download", "remove_all_finished_downloads", null, ProtocolRequest.RequestPriority.PriorityHigh), d =>
                        {
                            if (successCallback != null)
                            {
                                successCallback(true);
                            }
                            _kernel.Get<IDownloadStatus>().TriggerUpdate();
                        }, (d, e, i) =>
                           {
                               if(successCallback != null)
                               {
                                   successCallback(false);
                               }
                               _kernel.Get<IDownloadStatus>().TriggerUpdate();
                           });
        }

        /// <summary>
        /// Pauses every download with a single parameterless command. It gives no LCD feedback,
        /// only the optional callback and a status refresh.
        /// </summary>
        public virtual void PauseAll(DownloadServiceSuccessType successCallback = null)
        {
            Logger.Info("Pausing All Downloads");
            var connection = _kernel.Get<ProtocolConnection>();
            connection.QueueRequest(new ProtocolRequest("download", "pause_all_downloads", null, ProtocolRequest.RequestPriority.PriorityHigh), d =>
            {
                if (successCallback != null)
                {
                    successCallback(true);
                }
                _kernel.Get<IDownloadStatus>().TriggerUpdate();
            }, (d, e, i) =>
            {
                if (successCallback != null)
                {
                    successCallback(false);
                }
                _kernel.Get<IDownloadStatus>().TriggerUpdate();
            });
        }

        /// <summary>
        /// Resumes every download. It has the same callback and refresh pattern as PauseAll and
        /// likewise posts no LCD message.
        /// </summary>
        public virtual void ResumeAll(DownloadServiceSuccessType successCallback = null)
        {
            Logger.Info("Resuming All Downloads");
            var connection = _kernel.Get<ProtocolConnection>();
            connection.QueueRequest(new ProtocolRequest("download",
                                                         "resume_all_downloads", null,
                                                         ProtocolRequest.RequestPriority.PriorityHigh), d =>
                         {
                             if (successCallback != null)
                             {
                                 successCallback(true);
                             }
                             _kernel.Get<IDownloadStatus>().TriggerUpdate();
                         }, (d, e, i) =>
                            {
                                if (successCallback != null)
                                {
                                    successCallback(false);
                                }
                                _kernel.Get<IDownloadStatus>().TriggerUpdate();
                            });
        }

        /// <summary>
        /// Resumes one download by its id. Unlike ResumeAll, it always posts an LCD message for
        /// success or failure before running the callback.
        /// </summary>
        public virtual void ResumeDownload(long downloadId, DownloadServiceSuccessType successCallback = null)
        {
            Logger.InfoFormat("Resuming Download {0}", downloadId);
            var connection = _kernel.Get<ProtocolConnection>();
            connection.QueueRequest(new ProtocolRequest("download",
                                                         "resume_download", new Dictionary<string, object>
                                                                                {
                                                                                    {"download_id", downloadId}
                                                                                },
                                                         ProtocolRequest.RequestPriority.PriorityHigh), d =>
                                                    {
                                                        // In this handler and the matching ones in
                                                        // PauseDownload and RemoveDownload, the LCD message
                                                        // comes before the callback. The queue-adding
                                                        // methods use the reverse order.
                                                        Messenger.Default.Send(new PushLCDMessageMessage(Strings.DownloadService_ResumeDownload_Resumed_Download));
                                                        if (successCallback != null)
                                                        {
                                                            successCallback(true);
                                                        }
                                                        _kernel.Get<IDownloadStatus>().TriggerUpdate();
                                                    }, (d, e, i) =>
                                                           {
                                                               Messenger.Default.Send(new PushLCDMessageMessage(Strings.DownloadService_ResumeDownload_Failed_to_Resume_Download));
                                                               if (successCallback != null)
                                                               {
                                                                   successCallback(false);
                                                               }
                                                               _kernel.Get<IDownloadStatus>().TriggerUpdate();
                                                           });
        }

        /// <summary>
        /// Pauses one download by its id, mirroring ResumeDownload with its own success and failure
        /// messages.
        /// </summary>
        public virtual void PauseDownload(long downloadId, DownloadServiceSuccessType successCallback = null)
        {
            Logger.InfoFormat("Pausing Download {0}", downloadId);
            var connection = _kernel.Get<ProtocolConnection>();
            connection.QueueRequest(new ProtocolRequest("download",
                                                         "pause_download", new Dictionary<string, object>
                                                                               {
                                                                                   {"download_id", downloadId}
                                                                               },
                                                         ProtocolRequest.RequestPriority.PriorityHigh), d =>
                                                    {
                                                        Messenger.Default.Send(new PushLCDMessageMessage(Strings.DownloadService_PauseDownload_Paused_Download));
                                                        if (successCallback != null)
                                                        {
                                                            successCallback(true);
                                                        }
                                                        _kernel.Get<IDownloadStatus>().TriggerUpdate();
                                                    }, (d, e, i) =>
                                                           {
                                                               Messenger.Default.Send(new PushLCDMessageMessage(Strings.DownloadService_PauseDownload_Failed_to_Pause_Download));
                                                               if (successCallback != null)
                                                               {
                                                                   successCallback(false);
                                                               }
                                                               _kernel.Get<IDownloadStatus>().TriggerUpdate();
                                                           });
        }

        /// <summary>
        /// Removes one download by its id. The LCD messages depend on notifyUser, while the
        /// callback and the status refresh always run.
        /// </summary>
        public virtual void RemoveDownload(long downloadId, bool notifyUser = true, DownloadServiceSuccessType successCallback = null)
        {
            Logger.InfoFormat("Removing Download {0}", downloadId);
            var connection = _kernel.Get<ProtocolConnection>();
            connection.QueueRequest(new ProtocolRequest("download",
                                                         "remove_download", new Dictionary<string, object> {
                                                             {"download_id", downloadId}
                                                         },
                                                         ProtocolRequest.RequestPriority.PriorityHigh), d =>
                                                         {
                                                             if (notifyUser)
                                                             {
                                                                 Messenger.Default.Send(new PushLCDMessageMessage(Strings.DownloadService_RemoveDownload_Removed_Download));
                                                             }
                                                             if (successCallback != null)
                                                             {
                                                                 successCallback(true);
                                                             }
                                                             _kernel.Get<IDownloadStatus>().TriggerUpdate();
                                                         }, (d, e, i) =>
                                                                 {
                                                                     if (notifyUser)
                                                                     {
                                                                         Messenger.Default.Send(new PushLCDMessageMessage(Strings.DownloadService_RemoveDownload_Failed_to_Remove_Download));
                                                                     }
                                                                     if (successCallback != null)
                                                                     {
                                                                         successCallback(false);
                                                                     }
                                                                     _kernel.Get<IDownloadStatus>().TriggerUpdate();
                                                                 });
        }
    }

    /// <summary>
    /// Callback for the methods that add downloads. downloadId holds the server's id when success
    /// is true and is null when success is false.
    /// </summary>
    public delegate void DownloadServiceQueueDownloadSuccessType(bool success, long? downloadId);
    /// <summary>
    /// Callback for commands that return no id; it only reports whether the request succeeded.
    /// </summary>
    public delegate void DownloadServiceSuccessType(bool success);

    /// <summary>
    /// The contract implemented by DownloadService. Default parameter values are taken from the
    /// type a caller uses, not from the object.
    /// </summary>
    interface IDownloadService
    {
        /// <summary>
        /// Through this interface intoTmp defaults to false. DownloadService declares it without a
        /// default, so a caller holding the class type must pass it explicitly.
        /// </summary>
        void DownloadFilegroup(string filegroupId, bool intoTmp = false, bool videoPreview = false, DownloadServiceQueueDownloadSuccessType successCallback = null);
        void DownloadFile(string fileId, string subject, string directory, long size, bool intoTmp = false, bool onTop = false, bool notifyUser = true, DownloadServiceQueueDownloadSuccessType successCallback = null);
        void ClearFinished(DownloadServiceSuccessType successCallback = null);
        void PauseAll(DownloadServiceSuccessType successCallback = null);
        void ResumeAll(DownloadServiceSuccessType successCallback = null);
        void ResumeDownload(long downloadId, DownloadServiceSuccessType successCallback = null);
        void PauseDownload(long downloadId, DownloadServiceSuccessType successCallback = null);
        void RemoveDownload(long downloadId, bool notifyUser = true, DownloadServiceSuccessType successCallback = null);
        void DownloadNzb(byte[] nzbData, string title, IList<int> onlyDownloadThese, DownloadServiceQueueDownloadSuccessType successCallback = null);
        /// <summary>
        /// Declared here without a callback, so the outcome of a move is observable only through
        /// the status refresh that follows.
        /// </summary>
        void MoveDownloadToIndex(Selberex.Models.Download download, int index);
    }
}
