/*
 * Shows a dialog pointing at a URL supplied by the daemon, at most once every five minutes. The
 * constructor subscribes to changes in both the quota and the bonus, but those events do nothing
 * until Run has succeeded. Run checks the preference, asks the daemon for settings, stores the URL
 * and a volume threshold, and shows the dialog once. Afterwards, the first time quota plus bonus
 * drops below the threshold, QuotaChanged asks for the dialog a single further time. ShowPopup
 * checks the preference again and applies the five-minute spacing.
 */
using System;
using System.ComponentModel;
using log4net;
using Selberex.Preferences;
using Selberex.Protocol;
using Selberex.Util;
using Ninject;

namespace Selberex
{
    internal class SuperCCSpecial
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SuperCCSpecial));
        private readonly TimeSpan _minTimeBetweensPopups = TimeSpan.FromMinutes(5);
        private readonly IKernel _kernel;
        private readonly QuotaUpdater _quotaUpdater;
        private long _downloadVolumeThreshold;
        private DateTime _lastShownPopup = DateTime.MinValue;
        private bool _shownDownloadThresholdPopup;
        private string _url;

        public SuperCCSpecial(IKernel kernel, QuotaUpdater quotaUpdater)
        {
            _kernel = kernel;
            _quotaUpdater = quotaUpdater;

            _quotaUpdater.Quota.PropertyChanged += QuotaChanged;
            _quotaUpdater.Bonus.PropertyChanged += QuotaChanged;
        }

        private void QuotaChanged(object sender, PropertyChangedEventArgs e)
        {
            // Before Run succeeds the threshold is 0 and the URL is null, so nothing happens.
            // After the threshold dialog has been requested once, nothing happens either.
            if (_downloadVolumeThreshold == 0 || _shownDownloadThresholdPopup || _url == null)
                return;

            // Both statuses must differ from the enum default, so the sum is taken only when both
            // have a non-default status.
            if (_quotaUpdater.Quota.Status != default(QuotaT.StatusEnum) &&
                _quotaUpdater.Bonus.Status != default(QuotaT.StatusEnum))
            {
                // For example, a quota of 3 plus a bonus of 1 gives 4, which is below a threshold
                // of 5, so the dialog is requested.
                var remainingVolume = _quotaUpdater.Quota.Quota + _quotaUpdater.Bonus.Quota;
                if (remainingVolume < _downloadVolumeThreshold)
                {
                    // The flag is set before ShowPopup. If the five-minute spacing suppresses this
                    // call, the threshold dialog is never requested again.
                    _shownDownloadThresholdPopup = true;
                    ShowPopup();
                }
            }
        }

        public void Run()
        {
            if (!Preferences.Preferences.Instance.IsSuperCCSpecialEnabled())
                return;

            var connection = _kernel.Get<ProtocolConnection>();
            connection.QueueRequest(
                new ProtocolRequest("daemon", "get_super_cc_special", null,
                                    ProtocolRequest.RequestPriority.PriorityNormal), response =>
                                        {
                                            bool enabled = response.Parameter["enabled"];
                                            if (!enabled) return;
                                            // Version and language placeholders in the URL are
                                            // substituted before it is stored for the dialog.
                                            _url = VersionUtils.ReplaceVersionAndLanguage(response.Parameter["url"]);
                                            _downloadVolumeThreshold = response.Parameter["threshold"];
                                            ShowPopup();
                                        }, (error, message, response) =>
                                               {
                                                   Logger.ErrorFormat("Could not fetch super_cc_special settings: {0}",
                                                                      message);
                                               }, 300 * 1000);
        }

        private void ShowPopup()
        {
            if (!Preferences.Preferences.Instance.IsSuperCCSpecialEnabled())
                return;

            // For example, if the dialog was shown at 10:00, a call at 10:03 returns here and a
            // call at 10:05 shows it.
            if (_lastShownPopup != DateTime.MinValue &&
                DateTime.Now - _lastShownPopup < _minTimeBetweensPopups)
            {
                return;
            }

            _lastShownPopup = DateTime.Now;
            // Topmost keeps the dialog above other windows. Show returns without waiting for the
            // dialog to close.
            var dialog = new SuperCCSpecialDialog(_url) {Topmost = true};
            dialog.Show();
        }
    }
}
