using System;

namespace EVROLIN.Business
{
    public static class TimeZoneHelper
    {
        /// <summary>
        /// Get DateTime in UTC format from a specific timezone
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="SourceTimeZoneId">Timezone Id from which to convert from</param>
        /// <returns></returns>
        public static DateTime GetUTCDateTime(DateTime date, string SourceTimeZoneId)
        {
            DateTime utctime = date;

            try
            {
                // A blank id or "undefined" (case ignored) returns the date unchanged.
                if (!string.IsNullOrWhiteSpace(SourceTimeZoneId) && !string.Equals(SourceTimeZoneId, "undefined", StringComparison.CurrentCultureIgnoreCase))
                {
                    // One or two String Ending Issue Fixes are Added into the Code.
                    if (SourceTimeZoneId.Length == 30)
                    {
                        if (SourceTimeZoneId.EndsWith("Tim"))
                            SourceTimeZoneId = SourceTimeZoneId + "e";
                        else if (SourceTimeZoneId.Contains("(") && !SourceTimeZoneId.Contains(")"))
                            SourceTimeZoneId = SourceTimeZoneId + ")";
                    }
                    // An unknown id throws TimeZoneNotFoundException out of this method.
                    TimeZoneInfo tzfrom = TimeZoneInfo.FindSystemTimeZoneById(SourceTimeZoneId);
                    TimeZoneInfo tzto = TimeZoneInfo.FindSystemTimeZoneById("UTC");

                    utctime = TimeZoneInfo.ConvertTime(date, tzfrom, tzto);
                }
            }
            catch(Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this line.
                throw ex;
            }
            return utctime;
        }

        /// <summary>
        /// Get DateTime in UTC format from current timezone
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static DateTime GetUTCDateTime(DateTime date)
        {
            // Uses the machine's local zone id.
            return GetUTCDateTime(date, TimeZoneInfo.Local.Id);
        }

        /// <summary>
        /// Gets the formatted UTC datetime. This string is used in a variety of places
        /// such as ATOM date format 
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="SourceTimeZoneId">The source time zone id.</param>
        /// <returns></returns>
        public static string GetUTCDateTimeString(DateTime dt, string SourceTimeZoneId)
        {
            var utcdate = GetUTCDateTime(dt, SourceTimeZoneId);
            return ToUTCDateTimeString(utcdate);
        }

        /// <summary>
        /// Returns the given date in UTC format. This string is used in a variety of
        /// places such as ATOM date format 
        /// </summary>
        /// <param name="dt">The datetime value. This value should already
        /// be in UTC</param>
        /// <returns></returns>
        public static string ToUTCDateTimeString(this DateTime dt)
        {
            // Gives a compact UTC stamp, for example 2024-03-05 14:07:09 becomes
            // "20240305T140709Z"; the date must already be UTC.
            return dt.ToString("yyyyMMddTHHmmssZ");
        }
    }
}
