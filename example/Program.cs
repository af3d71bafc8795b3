using System;
using System.Collections.Generic;
using EVROLIN.Business;

namespace Example
{
    /// <summary>
    /// The library's short example: does the host's part, then runs a few jobs and prints what they return.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var meeting = new iEvent
            {
                ProductId = 1001, ShortName = "Annual Meeting", ShortDescr = "<p>Three days of sessions.</p>", Location = "Convention Center",
                StartDateTime = TimeZoneHelper.GetUTCDateTime(new DateTime(2025, 6, 2, 9, 0, 0), "America/New_York"),
                EndDateTime = TimeZoneHelper.GetUTCDateTime(new DateTime(2025, 6, 4, 17, 0, 0), "America/New_York"),
                DtStamp = DateTime.UtcNow
            };
            var calendar = new iCalendar { ProductId = "1001", EventList = new List<iEvent> { meeting } };
            Console.WriteLine(calendar.GetIcalString());
        }
    }
}
