/*
 * Builds VCALENDAR text: a header with version 2.0 and the ProductId, then the text from
 * GetiEventString for each event in EventList order, then the closing line. Every line ends with
 * Environment.NewLine. EventList must be set, because foreach over null throws.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EVROLIN.Business
{
    public class iCalendar
    {
        public string ProductId;
        public List<iEvent> EventList;

        public string GetIcalString()
        {
            var sbIcalString = new StringBuilder();
            sbIcalString.Append("BEGIN:VCALENDAR");
            sbIcalString.Append(System.Environment.NewLine);
            sbIcalString.Append("VERSION:2.0");
            sbIcalString.Append(System.Environment.NewLine);
            sbIcalString.Append(string.Format("PRODID:{0}", ProductId));
            sbIcalString.Append(System.Environment.NewLine);
            foreach (var evt in EventList)
            {
                sbIcalString.Append(evt.GetiEventString());
                sbIcalString.Append(System.Environment.NewLine);
            }
            sbIcalString.Append("END:VCALENDAR");
            sbIcalString.Append(System.Environment.NewLine);
            return sbIcalString.ToString();
        }
    }
}
