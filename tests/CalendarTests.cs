/*
 * Checks the text that iCalendar and iEvent render: the calendar wrapper with its PRODID, each
 * event's UID, start and end times written with a Z suffix, summary, location and a 15-minute
 * alarm trigger. It also checks that lines longer than 70 characters are folded into a
 * 70-character first line and continuation lines that begin with a space.
 */
using System;
using System.Collections.Generic;
using EVROLIN.Business;
using Xunit;

namespace Tests
{
    public class CalendarTests
    {
        /// <summary>
        /// Fixed start, end and stamp times keep the rendered text the same on every run, so the
        /// assertions can compare exact strings.
        /// </summary>
        static iEvent Event(long id, string name) => new iEvent
        {
            ProductId = id, ShortName = name, ShortDescr = "<p>Details</p>", Location = "Hall A",
            StartDateTime = new DateTime(2024, 3, 5, 14, 0, 0), EndDateTime = new DateTime(2024, 3, 5, 16, 30, 0),
            DtStamp = new DateTime(2024, 1, 2, 3, 4, 5)
        };

        [Fact]
        public void CalendarOfTwoEventsGivesIcsText()
        {
            var cal = new iCalendar { ProductId = "42", EventList = new List<iEvent> { Event(42, "Annual meeting"), Event(43, "Workshop") } };
            string ics = cal.GetIcalString();
            string nl = Environment.NewLine;
            // The second event's UID:43 shows that UID comes from each event's own ProductId.
            Assert.StartsWith("BEGIN:VCALENDAR" + nl + "VERSION:2.0" + nl + "PRODID:42" + nl + "BEGIN:VEVENT" + nl + "UID:42" + nl, ics);
            Assert.Contains("DTSTART:20240305T140000Z" + nl + "DTEND:20240305T163000Z" + nl + "SUMMARY:Annual meeting" + nl + "LOCATION:Hall A", ics);
            Assert.Contains("UID:43", ics);
            Assert.Contains("TRIGGER:-PT15M", ics);
            Assert.EndsWith("END:VEVENT" + nl + "END:VCALENDAR" + nl, ics);
        }

        [Fact]
        public void LongLinesAreFoldedOnceEach()
        {
            string text = new string('a', 61) + new string('b', 70);   // "SUMMARY:" + 131 = 139: 70 then 69
            string ics = Event(1, text).GetiEventString();
            string nl = Environment.NewLine;
            string line = "SUMMARY:" + text;
            Assert.Contains(line.Substring(0, 70) + nl + " " + line.Substring(70) + nl + "LOCATION:", ics);

            string exact = new string('x', 140 - "DESCRIPTION:".Length);   // a remainder of exactly 70
            string folded = Event(1, exact).GetiEventString();
            string desc = "DESCRIPTION:" + exact;
            // The 140-character line splits into 70 and 70 characters, and the next property
            // expected after the folded description is X-ALT-DESC.
            Assert.Contains(desc.Substring(0, 70) + nl + " " + desc.Substring(70) + nl + "X-ALT-DESC", folded);
            // Guards against the 70-character remainder being folded again or written a second
            // time.
            Assert.DoesNotContain(desc.Substring(70) + nl + " " + desc.Substring(70), folded);
        }
    }
}
