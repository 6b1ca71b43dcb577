/*
 * Mirrors the progress of one non-priority download onto the LCD status display by sending MVVM
 * Light messages. The constructor subscribes to the download status events. DownloadStarted
 * records the download's Id, and the other handlers ignore every other download. This updater owns
 * at most one pushed "default" status line, held in _defaultMessage. It pops that line before
 * pushing a new one, and drops it when the tracked download finishes or is removed. Detail text
 * and the progress bar are driven by separate messages, so each handler clears or hides them
 * explicitly.
 */
using GalaSoft.MvvmLight.Messaging;
using Selberex.Download;
using Selberex.Messages;
using Selberex.Models;
using Selberex.Util;
using Ninject;
using System;

namespace Selberex.LCDScreen
{
	using Download = Selberex.Models.Download;

	internal class LCDStatusDownloadUpdater
	{
		/// <summary>
		/// Kept so StopReasonChanged can read the current StopReason when the event fires.
		/// </summary>
		private readonly IKernel _kernel;

		/// <summary>
		/// The default line this instance last pushed, or null when none is on the display;
		/// RemoveDefaultMessage pops exactly this string.
		/// </summary>
		private string _defaultMessage;

		/// <summary>
		/// Id of the tracked download; -1 means none is tracked.
		/// </summary>
		private long _downloadId = -1;

		public LCDStatusDownloadUpdater(IKernel kernel)
		{
			_kernel = kernel;
			kernel.Get<IDownloadStatus>().DownloadStarted += DownloadStarted;
			kernel.Get<IDownloadStatus>().DownloadFinished += DownloadFinished;
			kernel.Get<IDownloadStatus>().DownloadStateChanged +=
				DownloadStateChanged;
			kernel.Get<IDownloadStatus>().DownloadUpdated += DownloadUpdated;
			// Removal uses the same handler as finishing, so a removed tracked download clears the
			// display in the same way.
			kernel.Get<IDownloadStatus>().DownloadRemoved += DownloadFinished;
			kernel.Get<IDownloadStatus>().AllDownloadsStoppedReasonChanged += StopReasonChanged;
		}

		/// <summary>
		/// Clears the detail text first so old progress text never sits under a new headline. A
		/// paused download shows a fixed line and hides its bar, whatever its Status.
		/// </summary>
		private void UpdateStatesWithDownload(Download download)
		{
            Messenger.Default.Send(new SetLCDMessageDetailMessage(""));
			if (download.RunStatus == Download.RunState.Paused)
			{
				UpdateDefaultMessage("Download Paused.");
                Messenger.Default.Send(new CurrentDownloadHideProgress());
			}
			else
			{
				UpdateDefaultMessage(DefaultMessageForDownload(download));
			}
		}

		/// <summary>
		/// Maps the download stage to a headline. It returns "" for any stage not listed, including
		/// post-processing in a state other than repair or extract, and that empty string is still
		/// pushed as the default line.
		/// </summary>
		private string DefaultMessageForDownload(Download download)
		{
			switch (download.Status)
			{
				case Download.State.Download:
					return "Downloading";
				case Download.State.ResolveFiles:
				case Download.State.ResolveMessageIds:
					return "Preparing Download";
				case Download.State.PostProcess:
					switch (download.PostProcessingStatus)
					{
						case Download.PostProcessingState.Repair:
							return "Veryfiying Download";
						case Download.PostProcessingState.Extract:
							return "Extracting Download";
					}
					break;
			}
			return "";
		}

		private void RemoveDefaultMessage()
		{
			// The null check lets this run repeatedly without popping anything twice.
			if (_defaultMessage != null)
			{
                Messenger.Default.Send(new PopDefaultLCDMessageMessage(_defaultMessage));
				_defaultMessage = null;
			}
		}

		private void UpdateDefaultMessage(string message)
		{
			// Popping before pushing keeps only one default line from this instance on the
			// display.
			RemoveDefaultMessage();
			_defaultMessage = message;
            Messenger.Default.Send(new PushLCDMessageMessage(message, true, TimeSpan.Zero));
		}

		private void DownloadStarted(object sender, DownloadEventArgs e)
		{
			// Priority downloads never touch the display, and they never replace the tracked Id.
			if (e.Download.Priority)
			{
				return;
			}
			// A newer start takes over tracking, so events from the previous download are ignored
			// afterwards.
			_downloadId = e.Download.Id;
			UpdateStatesWithDownload(e.Download);
		}

		private void DownloadFinished(object sender, DownloadEventArgs e)
		{
			if (e.Download.Priority)
			{
				return;
			}
			// Only the tracked download can clear the display. A finish event for any other Id
			// leaves the current line in place.
			if (e.Download.Id != _downloadId)
			{
				return;
			}
			_downloadId = -1;
			RemoveDefaultMessage();
            Messenger.Default.Send(new SetLCDMessageDetailMessage(""));
            Messenger.Default.Send(new CurrentDownloadHideProgress());
		}

		private void DownloadStateChanged(object sender, DownloadEventArgs e)
		{
			if (e.Download.Priority)
			{
				return;
			}
			if (e.Download.Id != _downloadId)
			{
				return;
			}

			UpdateStatesWithDownload(e.Download);

			// The headline is refreshed for any run state, but the progress bar is only reset
			// while the download is running.
			if (e.Download.RunStatus != Download.RunState.Running)
			{
				return;
			}

			switch (e.Download.Status)
			{
				case Download.State.ResolveFiles:
				case Download.State.ResolveMessageIds:

                    // While files or message ids are being resolved, the old bar is hidden first
                    // and a progress message built with true is sent after it.
                    Messenger.Default.Send(new CurrentDownloadHideProgress());
                    Messenger.Default.Send(new CurrentDownloadProgress(true));
					break;
				case Download.State.Download:
				case Download.State.PostProcess:
                    Messenger.Default.Send(new CurrentDownloadHideProgress());
					break;
			}
		}

		private void DownloadUpdated(object sender, DownloadEventArgs e)
		{
			if (e.Download.Priority)
			{
				return;
			}
			if (e.Download.Id != _downloadId)
			{
				return;
			}

			// Progress is sent only for the downloading and post-processing stages; the resolve
			// stages send nothing.
			switch (e.Download.Status)
			{
				case Download.State.Download:
                    // Sent as 0, the total bytes and the transferred bytes. For example, 500 of
                    // 2000 bytes gives (0, 2000, 500).
                    Messenger.Default.Send(new CurrentDownloadProgress(0, e.Download.TotalSizeBytes,
						e.Download.TransferredSizeBytes));

					Messenger.Default.Send(new SetLCDMessageDetailMessage(StringUtil.FormatDownloadProgress(e.Download,
						FormatMode.FormatModeShort)));
					break;
				case Download.State.ResolveFiles:
				case Download.State.ResolveMessageIds:
					break;
				case Download.State.PostProcess:
					switch (e.Download.PostProcessingStatus)
					{
						case Download.PostProcessingState.Repair:
                            // Repair and extract progress are sent with 0 and 1 in place of the
                            // byte counts used while downloading.
                            Messenger.Default.Send(new CurrentDownloadProgress(0, 1, e.Download.RepairProgress));
							break;
						case Download.PostProcessingState.Extract:
                            Messenger.Default.Send(new CurrentDownloadProgress(0, 1, e.Download.ExtractProgress));
							break;
					}
					break;
			}
		}

		private void StopReasonChanged(object sender, EventArgs e)
		{
			// Only these three stop reasons change the headline; any other value leaves the
			// current line unchanged.
			switch (_kernel.Get<IDownloadStatus>().StopReason)
			{
				case DownloadStatus.StopReasonType.InternetUnavailable:
					UpdateDefaultMessage("No internet connection available.");
					break;
				case DownloadStatus.StopReasonType.NntpError:
					UpdateDefaultMessage("Download problem, please try again later.");
					break;
				case DownloadStatus.StopReasonType.NoQuotaLeft:

					UpdateDefaultMessage("Downloads paused, no quota left.");
					break;
			}
		}
	}
}
