/*
 * Checks that TimeZoneHelper turns a wall-clock time in a named zone into UTC and into compact UTC
 * text, and that a blank or "undefined" zone leaves the time as it is.
 */
using System;
using EVROLIN.Business;
using Xunit;

namespace Tests
{
    public class TimeZoneTests
    {
        [Fact]
        public void ConvertsFromAZoneToUtc()
        {
            var date = new DateTime(2024, 7, 1, 9, 0, 0);
            // New York is on daylight time in July, four hours behind UTC, so 09:00 becomes 13:00.
            Assert.Equal(new DateTime(2024, 7, 1, 13, 0, 0), TimeZoneHelper.GetUTCDateTime(date, "America/New_York"));
            Assert.Equal(date, TimeZoneHelper.GetUTCDateTime(date, "undefined"));
            Assert.Equal(date, TimeZoneHelper.GetUTCDateTime(date, ""));
            // A zone id that cannot be resolved throws instead of falling back to the unchanged
            // time.
            Assert.Throws<TimeZoneNotFoundException>(() => TimeZoneHelper.GetUTCDateTime(date, "Nowhere/Unknown"));
        }

        [Fact]
        public void GivesTheUtcTextOfAZonedTime()
        {
            // In March, before the daylight switch, New York is five hours behind, so 14:07:09
            // becomes 19:07:09 with a trailing Z.
            Assert.Equal("20240305T190709Z", TimeZoneHelper.GetUTCDateTimeString(new DateTime(2024, 3, 5, 14, 7, 9), "America/New_York"));
        }
    }
}
