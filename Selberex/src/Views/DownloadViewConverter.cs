/*
 * Turns one download into what its row shows: which panel, the panel's two texts, and the bar's
 * fraction. Convert works out the view type first and passes it on, so ViewType decides which
 * branch of DescriptionText and of DetailText applies. Progress reads the download's state
 * directly and ignores the view type.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Selberex.Resources;
using Selberex.Util;

namespace Selberex.Views
{
    using Download = Selberex.Models.Download;

    /// <summary>
    /// Works out the DownloadView property named by the ConverterParameter (ViewType,
    /// DescriptionText, DetailText or Progress) from a row's download. values[0] is the download;
    /// the other values are the properties the result depends on, bound so that it is worked out
    /// again when they change.
    /// </summary>
    internal class DownloadViewConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing row, a placeholder or any other object type gives UnsetValue, so the
            // target keeps its fallback or default value.
            var download = values[0] as Download;
            if (download == null)
                return DependencyProperty.UnsetValue;

            // Worked out once here because both the description and the detail text depend on it.
            var viewType = ViewType(download);
            switch ((string) parameter)
            {
                case "ViewType":
                    return viewType;
                case "DescriptionText":
                    return DescriptionText(download, viewType);
                case "DetailText":
                    // Speed and time left, as the status line shows them, while data comes in.
                    return viewType == DownloadView.ViewTypeType.ProgressView && download.Status == Download.State.Download &&
                           download.RunStatus != Download.RunState.Paused
                        ? download.FormatDownloadProgress(FormatMode.FormatModeLong)
                        : "";
                // Any parameter not matched above, Progress among them, gets the bar fraction.
                default:
                    return Progress(download);
            }
        }

        /// <summary>
        /// Bindings that use this converter must be one-way, because any write-back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The checks run in priority order: an error beats finished, and finished beats progress.
        /// For example, a finished download whose error value is nonzero shows ErrorView.
        /// </summary>
        private static DownloadView.ViewTypeType ViewType(Download download)
        {
            // A null Error and an Error whose Value is 0 both mean there is no error.
            if (download.Error != null && download.Error.Value != 0)
                return DownloadView.ViewTypeType.ErrorView;
            if (download.RunStatus == Download.RunState.Finished)
                return DownloadView.ViewTypeType.FinishedView;
            // Post-processing counts as progress only once a stage has started. A PostProcess
            // download whose stage is None falls through to PreparingView.
            if (download.Status == Download.State.Download ||
                (download.Status == Download.State.PostProcess &&
                 download.PostProcessingStatus != Download.PostProcessingState.None))
                return DownloadView.ViewTypeType.ProgressView;
            return DownloadView.ViewTypeType.PreparingView;
        }

        private static string DescriptionText(Download download, DownloadView.ViewTypeType viewType)
        {
            switch (viewType)
            {
                case DownloadView.ViewTypeType.ErrorView:
                    // ErrorView is chosen only when Error is non-null, so this dereference holds.
                    return download.Error.ErrorDescription;
                case DownloadView.ViewTypeType.FinishedView:
                    return Strings.Download_DescriptionText_Finished;
                case DownloadView.ViewTypeType.ProgressView:
                    // While post-processing, the text shows the running stage's own progress. Any
                    // stage other than Repair is reported as extracting.
                    if (download.Status == Download.State.PostProcess)
                        return download.PostProcessingStatus == Download.PostProcessingState.Repair
                            ? string.Format(Strings.Download_LocalizedRepairProgress_Verifying, download.RepairProgress)
                            : string.Format(Strings.Download_LocalizedExtractProgress_Extracting, download.ExtractProgress);
                    // Transferred and total size, e.g. "120 MB of 700 MB".
                    return string.Format(
                        download.RunStatus == Download.RunState.Paused
                            ? Strings.Download_DescriptionText_PausedWithSize
                            : Strings.Download_DetailText,
                        Util.Size.FormatSize(download.TransferredSizeBytes), Util.Size.FormatSize(download.TotalSizeBytes));
            }
            // Reached only for PreparingView. Here Paused takes precedence over Queued, and every
            // other run state reads as preparing.
            if (download.RunStatus == Download.RunState.Paused)
                return Strings.Download_DescriptionText_Paused;
            return download.RunStatus == Download.RunState.Queued
                ? Strings.Download_DescriptionText_Queued
                : Strings.Download_DescriptionText_Preparing;
        }

        /// <summary>
        /// A fraction from 0 to 1, as the progress view's bar expects.
        /// </summary>
        private static double Progress(Download download)
        {
            // The stage's progress is returned as it is, with no division. Repair gives
            // RepairProgress and any other stage gives ExtractProgress.
            if (download.Status == Download.State.PostProcess)
                return download.PostProcessingStatus == Download.PostProcessingState.Repair
                    ? download.RepairProgress
                    : download.ExtractProgress;
            // For example, 350 MB transferred of 700 MB gives 0.5. A total of 0 returns 0 rather
            // than dividing by zero.
            return download.TotalSizeBytes > 0 ? (double) download.TransferredSizeBytes / download.TotalSizeBytes : 0.0;
        }
    }
}
