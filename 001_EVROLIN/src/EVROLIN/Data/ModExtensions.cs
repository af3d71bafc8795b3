/*
 * Extension helpers for reading ADO.NET values where DBNull marks missing data, for turning
 * DataRow values into nullable structs or Y/N flags, for moving times into UTC and formatting
 * them, and for small string checks. The methods are independent static calls and share no state.
 * A few build on each other: IsValid uses the object overload of IsNull, GetYesNoValue reads
 * through GetString, and CopyToDataTableHandleNoRows counts its input through ToEntityCollection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Objects.DataClasses;
using System.Text.RegularExpressions;

namespace EVROLIN.Data
{
    public static class ModExtensions
    {
        public static bool IsNull(this string o) => o == null;

        public static bool IsNull(this int? o) => !o.HasValue;

        public static bool IsNull(this object o) => o == null;

        /// <summary>
        /// Only DBNull.Value counts here and a plain null returns false, so pair this with IsNull
        /// where both can occur.
        /// </summary>
        public static bool IsDBNull(this object o) => DBNull.Value.Equals(o);

        /// <summary>
        /// Unlike the number helpers below, this one also maps a real null to an empty string.
        /// </summary>
        public static string GetNullAsEmptyString(this object o) => (o is DBNull || o == null) ? string.Empty : o.ToString();

        /// <summary>
        /// Only DBNull is special-cased: a null reaches Convert.ToInt32, which returns 0, and
        /// non-numeric text throws FormatException.
        /// </summary>
        public static int GetNullAsZero(this object o) => (o is DBNull) ? 0 : Convert.ToInt32(o);

        public static decimal GetNullAsDecimal(this object o) => (o is DBNull) ? 0M : Convert.ToDecimal(o);

        public static int GetInt(this object o) => (o is DBNull) ? 0 : Convert.ToInt32(o);

        /// <summary>
        /// Each side is trimmed so exactly one slash joins the parts, e.g. "a/" and "/b" give
        /// "a/b"; TrimEnd strips every trailing slash, and a null argument throws.
        /// </summary>
        public static string URLCombine(this string URL, string appendURL) => string.Format("{0}/{1}", URL.TrimEnd('/'), appendURL.TrimStart('/'));

        public static DateTime GetNullAsDateTime(this object o) => (o is DBNull) ? DateTime.MinValue : Convert.ToDateTime(o);

        /// <summary>
        /// Uses the culture-aware, case-sensitive string.Compare, so two nulls count as unchanged
        /// while null against empty counts as changed.
        /// </summary>
        public static bool CheckIfValueChanged(this string str, string strComparer) => string.Compare(str, strComparer) != 0;

        /// <summary>
        /// Both calls resolve to the object overload of IsNull; a table that has columns but no
        /// rows is still invalid.
        /// </summary>
        public static bool IsValid(this DataTable dt) => !((dt.IsNull() || dt.Rows.IsNull() || dt.Rows.Count == 0));

        public static bool IsValid(this DataRow dr) => !((dr.IsNull() || dr.ItemArray.IsNull() || dr.ItemArray.Length == 0));

        /// <summary>
        /// Builds an ISO 8601 basic-format stamp: the year, two-digit month and day, T, the 24-hour
        /// hour, minute and second, then Z. ToUniversalTime treats an Unspecified Kind as local
        /// time and leaves a Utc Kind unchanged.
        /// </summary>
        public static string ConvertToUTCString(this DateTime dt)
        {
            DateTime dtUtc = dt.ToUniversalTime();
            return dtUtc.Year.ToString() + dtUtc.ToString("MM") + dtUtc.ToString("dd") + "T" + dtUtc.ToString("HH") + dtUtc.ToString("mm") + dtUtc.ToString("ss") + "Z";
        }

        public static DateTime ConvertFromTimeZoneToUTC(this DateTime dt, string SourceTimeZoneId)
        {
            // A blank id or the text undefined, in any case, skips conversion and returns the
            // input as is.
            if (!string.IsNullOrWhiteSpace(SourceTimeZoneId) && !SourceTimeZoneId.Equals("undefined", StringComparison.CurrentCultureIgnoreCase))
            {
                // Repair time zone ids that arrive truncated to 30 characters
                if (SourceTimeZoneId.Length == 30)
                {
                    // At exactly 30 characters, an id ending in Tim gets its final e back, and one
                    // with an opening but no closing parenthesis gets the parenthesis; other
                    // 30-character ids pass unchanged.
                    if (SourceTimeZoneId.EndsWith("Tim"))
                    {
                        SourceTimeZoneId = SourceTimeZoneId + "e";
                    }
                    else if (SourceTimeZoneId.Contains("(") && !SourceTimeZoneId.Contains(")"))
                    {
                        SourceTimeZoneId = SourceTimeZoneId + ")";
                    }
                }

                // An id that is still unknown after repair makes FindSystemTimeZoneById throw
                // TimeZoneNotFoundException.
                TimeZoneInfo sourceZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(SourceTimeZoneId);
                TimeZoneInfo utcZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("UTC");

                return TimeZoneInfo.ConvertTime(dt, sourceZoneInfo, utcZoneInfo);
            }
            else
            {
                return dt;
            }
        }

        public static string ConvertToProperCase(this string str)
        {
            // Lowercasing first matters because ToTitleCase leaves all-uppercase words alone, so
            // "JOHN SMITH" becomes "John Smith" only after ToLower; null and empty both give
            // empty.
            return (string.IsNullOrEmpty(str)) ? string.Empty : System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(str.ToLower());
        }

        public static bool IsEmailAddress(this string str) => new Regex(@"^\S+@\S+\.\S+$").IsMatch(str);

        /// <summary>
        /// Converts through the value's string form and the type's TypeConverter, returning null
        /// for DBNull or for text the converter rejects instead of throwing; e.g. "42" gives 42 for
        /// int, and "abc" gives null.
        /// </summary>
        public static T? GetValue<T>(this DataRow row, string columnName) where T : struct
        {
            object o = row[columnName];
            if (o is DBNull)
            {
                return null;
            }
            string s = o.ToString();
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (!converter.IsValid(s))
            {
                return null;
            }
            return
            (T?)converter.ConvertFrom(s);
        }

        public static string GetString(this DataRow row, string columnName)
        {
            object o = row[columnName];
            // DBNull becomes null here, not empty as in GetNullAsEmptyString.
            if (o is DBNull) return null;
            return o.ToString();
        }

        public static bool GetYesNoValue(this DataRow row, string columnName)
        {
            string aValue = GetString(row, columnName);
            // Only an exact, case-sensitive "Y" is true; "y", "N", any other text and DBNull all
            // give false.
            return aValue == "Y";
        }

        public static string ToYesNoValue(this bool? value)
        {
            // Inverse of GetYesNoValue, except that a missing value stays null instead of being
            // written as N.
            if (!value.HasValue)
                return null;
            else return (value.Value) ? "Y" : "N";
        }

#pragma warning disable MethodName // Method name must be a PascalCase identifier.

        public static DataTable CopyToDataTableHandleNoRows<T>(this IEnumerable<T> Source) where T : DataRow
        {
            // CopyToDataTable throws on an empty source, so an empty sequence returns a new table
            // with no columns. Counting enumerates the source an extra time, and a null source
            // falls through to CopyToDataTable, which throws.
            if (Source != null && Source.ToEntityCollection().Count == 0)
            {
                return new DataTable();
            }
            else
            {
                return Source.CopyToDataTable();
            }
        }

#pragma warning restore MethodName // Method name must be a PascalCase identifier.

        public static EntityCollection<TEntity> ToEntityCollection<TEntity>(this IEnumerable<TEntity> source) where TEntity : class
        {
            EntityCollection<TEntity> toRet = null;
            // A null source throws ArgumentNullException without a parameter name.
            if (source == null)
            {
                throw new ArgumentNullException();
            }
            toRet = new EntityCollection<TEntity>();
            foreach (TEntity entity in source)
            {
                toRet.Add(entity);
            }
            return toRet;
        }
    }
}
