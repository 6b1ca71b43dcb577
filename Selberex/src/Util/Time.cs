/*
 * Formatting helpers that turn durations, elapsed time, byte rates and timestamps into text.
 * Durations use a short or a long style. Elapsed time since a date becomes a number followed by a
 * unit word. Byte rates are scaled to the largest 1024-based unit allowed. Most of the text comes
 * from localized resource strings. The SizeUnit enum and the byte constants serve only the rate
 * formatting.
 */
using System;
using Selberex.Resources;

namespace Selberex.Util
{
    public class Time
    {
        /// <summary>
        /// The order B &lt; KB &lt; MB &lt; GB matters because SizeInBiggestUnit compares units
        /// with &gt;=.
        /// </summary>
        public enum SizeUnit
        {
            B,
            KB,
            MB,
            GB
        }

        private const double GB = 1024*1024*1024;
        private const double MB = 1024*1024;
        private const double KB = 1024;

        public static string FormatTimeDuration(TimeSpan timeSpan, FormatMode formatMode)
        {
            if (formatMode == FormatMode.FormatModeShort)
            {
                if (timeSpan.TotalSeconds < 60)
                    return Strings.Time_FormatTimeDuration_Short_LessThanOneMinute;
                if (timeSpan.TotalMinutes < 60)
                    return String.Format(Strings.Time_FormatTimeDuration_Short_OnlyMinutes, timeSpan.TotalMinutes);

                // Whole hours are truncated and the remaining minutes (0–59) come from Minutes, so
                // 2h45m gives 2 and 45.
                return String.Format(Strings.Time_FormatTimeDuration_Short_HourMinutes, (int) timeSpan.TotalHours,
                                     timeSpan.Minutes);
            }

            if (timeSpan.TotalSeconds < 60)
                return Strings.Time_FormatTimeDuration_Long_LessThanOneMinute;
            // Matches 54 to 66 seconds, but anything under 60 has already returned, so in effect
            // it covers 60 up to just under 66 seconds.
            if (Math.Abs(timeSpan.TotalMinutes - 1) < .1)
                return Strings.Time_FormatTimeDuration_Long_OneMinute;
            if (timeSpan.TotalMinutes < 60)
                return String.Format(Strings.Time_FormatTimeDuration_Long_OnlyMinutes, timeSpan.TotalMinutes);
            // Covers 54 to 66 minutes. Under 60 has already returned, so this is 60 up to just
            // under 66 minutes, and it passes TotalMinutes rather than hours.
            if (Math.Abs(timeSpan.TotalHours - 1) < .1)
                return String.Format(Strings.Time_FormatTimeDuration_Long_1HourXMinutes, timeSpan.TotalMinutes);

            return String.Format(Strings.Time_FormatTimeDuration_Long_HourMinutes, (int) timeSpan.TotalHours,
                                 timeSpan.Minutes);
        }

        public static string DistanceOfTimeInWords(DateTime since)
        {
            // A date in the future gives a negative delta, which falls into the seconds branch.
            TimeSpan delta = DateTime.Now - since;

            string unit = null;
            int value = 0;

            if (delta.TotalSeconds < 60)
            {
                // The value stays 0 here, so the result reads as 0 followed by the seconds word.
                unit = Strings.Time_DistanceOfTimeInWords_seconds;
            }
            else if (delta.TotalSeconds < 60*60)
            {
                value = (int) delta.TotalMinutes;
                unit = value == 1
                           ? Strings.Time_DistanceOfTimeInWords_minute
                           : Strings.Time_DistanceOfTimeInWords_minutes;
            }
            else if (delta.TotalSeconds < 24*60*60)
            {
                value = (int) delta.TotalHours;
                unit = value == 1
                           ? Strings.Time_DistanceOfTimeInWords_hour
                           : Strings.Time_DistanceOfTimeInWords_hours;
            }
            else
            {
                var totalDays = (int) delta.TotalDays;
                if (totalDays < 7)
                {
                    value = totalDays;
                    unit = value == 1
                               ? Strings.Time_DistanceOfTimeInWords_day
                               : Strings.Time_DistanceOfTimeInWords_days;
                }
                else if (totalDays < 30)
                {
                    // Whole weeks, truncated: 20 days gives 2 weeks and 29 days gives 4.
                    int weeks = totalDays/7;
                    value = weeks;
                    unit = value == 1
                               ? Strings.Time_DistanceOfTimeInWords_week
                               : Strings.Time_DistanceOfTimeInWords_weeks;
                }
                else if (totalDays < 365)
                {
                    // Months are counted as 30 days: 45 days gives 1 month and 364 days gives 12.
                    int months = totalDays/30;
                    value = months;
                    unit = value == 1
                               ? Strings.Time_DistanceOfTimeInWords_month
                               : Strings.Time_DistanceOfTimeInWords_months;
                }
                else if (totalDays < 30000)
                {
                    // Years are counted as 365 days, so 400 days gives 1 year.
                    int years = totalDays/365;
                    value = years;
                    unit = value == 1
                               ? Strings.Time_DistanceOfTimeInWords_year
                               : Strings.Time_DistanceOfTimeInWords_years;
                }
                else
                {
                    // Well, this is probably a joke
                    return Strings.Time_DistanceOfTimeInWords_forever_ago;
                }
            }

            return String.Format("{0} {1}", value, unit);
        }

        private static string StringFromSizeUnitPerSecond(SizeUnit unit)
        {
            switch (unit)
            {
                case SizeUnit.MB:
                    return Strings.Time_StringFromSizeUnitPerSecond_MB;
                case SizeUnit.GB:
                    return Strings.Time_StringFromSizeUnitPerSecond_GB;
                case SizeUnit.B:
                    return Strings.Time_StringFromSizeUnitPerSecond_Bytes;
                case SizeUnit.KB:
                    return Strings.Time_StringFromSizeUnitPerSecond_KB;
                default:
                    return "";
            }
        }

        private static double SizeInBiggestUnit(long bytes, out SizeUnit unit, SizeUnit maxUnit = SizeUnit.GB)
        {
            // The test is strict, so exactly 1024 bytes stays in B. The maxUnit cap means 2 GB
            // with an MB cap gives 2048 MB.
            if (bytes > GB && maxUnit >= SizeUnit.GB)
            {
                unit = SizeUnit.GB;
                return bytes/GB;
            }
            if (bytes > MB && maxUnit >= SizeUnit.MB)
            {
                unit = SizeUnit.MB;
                return bytes/MB;
            }
            if (bytes > KB && maxUnit >= SizeUnit.KB)
            {
                unit = SizeUnit.KB;
                return bytes/KB;
            }
            unit = SizeUnit.B;
            return bytes;
        }

        public static string FormatSizePerSecond(long bytes, SizeUnit maxUnit = SizeUnit.GB)
        {
            SizeUnit unit;
            double size = SizeInBiggestUnit(bytes, out unit, maxUnit);

            // "##" rounds to a whole number, so 1.5 KB shows as "2". A size of zero formats as an
            // empty number, leaving only the space and the unit.
            return String.Format("{0:##} {1}", size, StringFromSizeUnitPerSecond(unit));
        }

        public static string ISO8601Date(DateTime dateTime)
        {
            // Writes the value's own fields with a literal T and Z. No time-zone conversion
            // happens here.
            return dateTime.ToString(@"yyyy-MM-ddTHH:mm:ssZ");
        }
    }
}
