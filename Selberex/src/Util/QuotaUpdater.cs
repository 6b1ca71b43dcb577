/*
 * Keeps the account's quota and bonus figures current. A high-priority "auth/request_quota_info"
 * request is sent at login and every 5 seconds while any download runs. One last request is sent
 * when downloads stop. Quota and Bonus are created once and updated in place, and change
 * notifications for both are raised after each response, so bindings read the new values.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Selberex.Download;
using Selberex.Messages;
using Selberex.Protocol;
using Ninject;

namespace Selberex.Util
{
	internal class QuotaUpdater : INotifyPropertyChanged
	{
		private readonly IKernel _kernel;

		/// <summary>
		/// Non-null only between StartUpdatingQuota and StopUpdatingQuota.
		/// </summary>
		private DispatcherTimer _timer;

		public QuotaUpdater(IKernel kernel)
		{
			_kernel = kernel;
			Quota = new QuotaT();
			Bonus = new QuotaT();
			_kernel.Get<IDownloadStatus>().NoDownloadsRunning +=
				NoDownloadsRunning;
			_kernel.Get<IDownloadStatus>().SomeDownloadRunning +=
				SomeDownloadsRunning;

			Messenger.Default.Register<LoggedInMessage>(this, LoggedIn);
		}

		public QuotaT Quota { get; private set; }

		public QuotaT Bonus { get; private set; }

		public event PropertyChangedEventHandler PropertyChanged;

		private void UpdateQuotaWithResult(QuotaT quota, long status, long left)
		{
			quota.Quota = left;
			quota.Status = (QuotaT.StatusEnum) status;
		}

		public void TriggerUpdate()
		{
			var connection = _kernel.Get<ProtocolConnection>();
			connection.QueueRequest(new ProtocolRequest("auth", "request_quota_info", null,
				ProtocolRequest.RequestPriority.PriorityHigh),
				response =>
				{
					// The status number is cast straight to QuotaT.StatusEnum, and "left" becomes
					// the Quota value.
					UpdateQuotaWithResult(Quota, response.Parameter["quota_status"], response.Parameter["quota_left"]);

					UpdateQuotaWithResult(Bonus, response.Parameter["bonus_status"], response.Parameter["bonus_left"]);

					// The objects are the same instances, so these notifications are what make
					// bindings refresh.
					OnPropertyChanged("Quota");
					OnPropertyChanged("Bonus");
				}, null, 300000);
		}

		private void LoggedIn(LoggedInMessage obj)
		{
			TriggerUpdate();
		}

		private void SomeDownloadsRunning(object sender, EventArgs e)
		{
			StartUpdatingQuota();
		}

		private void NoDownloadsRunning(object sender, EventArgs e)
		{
			// Polling stops, then one final request picks up the quota used by the finished
			// downloads.
			StopUpdatingQuota();
			TriggerUpdate();
		}

		private void StartUpdatingQuota()
		{
			// The timer ticks on the dispatcher of the thread that raised SomeDownloadRunning, at
			// SystemIdle priority.
			_timer = new DispatcherTimer(TimeSpan.FromSeconds(5), DispatcherPriority.SystemIdle,
				(d, e) =>
				{
					TriggerUpdate();
				}, Dispatcher.CurrentDispatcher);
			_timer.Start();
		}

		private void StopUpdatingQuota()
		{
			// This expects StartUpdatingQuota to have run first, because _timer is used without a
			// null check.
			_timer.Stop();
			_timer = null;
		}

		private void OnPropertyChanged(string propertyName)
		{
			// Copying the handler first means a listener that unsubscribes meanwhile cannot cause
			// a null call.
			PropertyChangedEventHandler handler = PropertyChanged;

			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
