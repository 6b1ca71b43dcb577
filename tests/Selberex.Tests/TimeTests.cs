/*
 * Checks how Time words the age of a past moment and the length of a duration.
 */
using System;
using Selberex.Util;
using Xunit;

namespace Selberex.Tests
{
    public class TimeTests
    {
        [Fact]
        public void AgeUnderAnHourIsGivenInMinutes()
        {
            // An age of 5.5 minutes reads as 5, so partial minutes are dropped, not rounded up.
            Assert.Equal("5 minutes ago", Time.DistanceOfTimeInWords(DateTime.Now.AddMinutes(-5.5)));
        }

        [Fact]
        public void DurationOverAnHourGivesWholeHoursAndTheRemainingMinutes()
        {
            // 90 minutes splits into 1 whole hour and 30 remaining minutes in the short format.
            Assert.Equal("1 h 30 min", Time.FormatTimeDuration(TimeSpan.FromMinutes(90), FormatMode.FormatModeShort));
        }
    }
}
