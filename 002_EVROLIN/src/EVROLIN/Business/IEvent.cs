/*
 * Builds the text of one iCalendar VEVENT block from public fields that the caller sets.
 * GetiEventString writes the properties in a fixed order. It sends each timestamp through
 * ConvertToUTCString and each free-text property through FoldText, then nests a display alarm
 * before closing the event. The result has no trailing line break, so a caller that joins several
 * events must add the separators and the enclosing calendar wrapper itself.
 */
using System;
using System.Text;

namespace EVROLIN.Business
{
    public class iEvent
    {
        /// <summary>
        /// Written as the UID property, so two events with the same ProductId produce the same UID.
        /// </summary>
        public Int64 ProductId;
        public DateTime StartDateTime;
        public DateTime EndDateTime;
        public string ShortName;
        public string ShortDescr;
        public DateTime DtStamp;
        public bool IsRecurring;
        public string Location;
        public string TimeOffset;

        public String GetiEventString()
        {
            String foldedLine = null;
            StringBuilder str = new StringBuilder();
            str.Append("BEGIN:VEVENT");
            str.Append(Environment.NewLine);
            str.Append(string.Format("UID:{0}", ProductId));
            str.Append(Environment.NewLine);
            str.Append(string.Format("DTSTAMP:{0}", ConvertToUTCString(DtStamp)));
            str.Append(Environment.NewLine);
            str.Append(string.Format("DTSTART:{0}", ConvertToUTCString(StartDateTime)));
            str.Append(Environment.NewLine);
            str.Append(string.Format("DTEND:{0}", ConvertToUTCString(EndDateTime)));
            str.Append(Environment.NewLine);
            foldedLine = FoldText("SUMMARY:" + ShortName);
            str.Append(foldedLine);
            str.Append(Environment.NewLine);
            // Location must not be null because Trim is called on it. A blank or whitespace-only
            // value still writes an empty LOCATION property rather than leaving it out.
            if (Location.Trim().Length > 0)
            {
                foldedLine = FoldText("LOCATION:" + Location);
                str.Append(foldedLine);
                str.Append(Environment.NewLine);
            }
            else
            {
                str.Append("LOCATION:");
                str.Append(Environment.NewLine);
            }
            foldedLine = FoldText("DESCRIPTION:" + ShortName);
            str.Append(foldedLine);
            str.Append(Environment.NewLine);
            // ShortDescr goes into an X- extension property tagged as HTML, and any line breaks in
            // it become a literal \n through FoldText.
            foldedLine = FoldText("X-ALT-DESC;FMTTYPE=text/html:" + ShortDescr);
            str.Append(foldedLine);
            str.Append(Environment.NewLine);
            str.Append("BEGIN:VALARM");
            str.Append(Environment.NewLine);
            // A negative duration trigger is relative to the event start, so the reminder is shown
            // 15 minutes before DTSTART.
            str.Append("TRIGGER:-PT15M");
            str.Append(Environment.NewLine);
            str.Append("ACTION:DISPLAY");
            str.Append(Environment.NewLine);
            str.Append("DESCRIPTION:Reminder");
            str.Append(Environment.NewLine);
            str.Append("END:VALARM");
            str.Append(Environment.NewLine);
            str.Append("END:VEVENT");

            return str.ToString();
        }

        private String ConvertToUTCString(DateTime dt)
        {
            // T and Z are not .NET format specifiers, so both appear literally. The value is
            // formatted as given with no time-zone conversion, so a caller should pass a UTC
            // DateTime for the Z suffix to hold.
            return dt.ToString("yyyyMMddTHHmmssZ");
        }

        private String FoldText(String strValue)
        {
            int startLength = 0;
            StringBuilder str = new StringBuilder();
            String txtToFold = String.Empty;


            // Line breaks become the two-character escape \n, which keeps the value on one logical
            // content line before folding.
            txtToFold = strValue.Replace(Environment.NewLine, "\\n");
            // A value under 70 characters is copied whole as a single unfolded line, and the loop
            // below runs only for 70 or more.
            if (strValue.Length >= 70)
            {
                startLength = 70;
            }
            else
            {
                startLength = strValue.Length;
                str.Append(txtToFold);
            }
            while (startLength >= 70)
            {
                if (str.Length == 0)
                {
                    str.Append(txtToFold.Substring(0, startLength));
                }
                else
                {
                    // Each continuation line starts with one space, which iCalendar readers strip
                    // when they rejoin folded lines.
                    str.AppendLine();
                    str.Append(" ");
                    str.Append(txtToFold.Substring(0, startLength));
                }
                txtToFold = txtToFold.Substring(startLength);
                // For 150 characters the output is 70, then 70, then 10.
                if (txtToFold.Length > 70)
                {
                    startLength = 70;
                }
                else
                {
                    // For exactly 140 characters, the remainder after the first chunk is 70, which
                    // is not over 70, so it becomes the last line here. For exactly 70, the
                    // remainder is empty, leaving a final line that holds only a space.
                    startLength = txtToFold.Length;
                    str.AppendLine();
                    str.Append(" ");
                    str.Append(txtToFold.Substring(0, startLength));
                    break;
                }

            }
            return str.ToString();
        }

    }
}
