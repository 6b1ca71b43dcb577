using System;

namespace Selberex.Util
{
    public static class StringUtil
    {
        private const string BinariesPrefix = "alt.binaries.";

        /// <summary>
        /// The transfer rate and, while data is still coming in, the time left at that rate, e.g.
        /// "2 MB/s, 5 min". The mode picks the short or long form of the time.
        /// </summary>
        public static string FormatDownloadProgress(this Models.Download download, FormatMode mode)
        {
            string speed = Time.FormatSizePerSecond(download.SpeedBytesPerSecond);
            // Without a rate there is no time left to work out.
            if (download.SpeedBytesPerSecond <= 0)
                return speed;

            var timeLeft = TimeSpan.FromSeconds((download.TotalSizeBytes - download.TransferredSizeBytes) /
                                                (double) download.SpeedBytesPerSecond);
            return speed + ", " + Time.FormatTimeDuration(timeLeft, mode);
        }

        /// <summary>
        /// The usual short form of a binaries group: "alt.binaries.multimedia" becomes
        /// "a.b.multimedia". Other names stay as they are.
        /// </summary>
        public static string AbbreviateNewsgroup(string newsgroup)
        {
            if (newsgroup.StartsWith(BinariesPrefix))
                return "a.b." + newsgroup.Substring(BinariesPrefix.Length);

            return newsgroup;
        }
    }
}
