// Stand-in part of the SQL Server databases: rewrites the T-SQL forms that the code's given queries use and SQLite
// lacks, so that they run on SqlEngine as written. Only these forms: the dbo schema, TOP (100) PERCENT, a leading
// TOP n, ISNULL, GETDATE() [- n], DATEADD(yy|mm|day, n, d), DATEDIFF(yy, a, b), string + beside a literal,
// COLLATE, FOR XML PATH('') lists, a nested join "JOIN a JOIN b ON .. ON ..", and the database's function
// usr_func_get_mbr_cycle_dates(1|2) (the current year's first and last day, as the queries' commented-out DATEADD
// lines read).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Stubs
{
    public static class TSql
    {
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly Dictionary<string, string> Units = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            { { "yy", "years" }, { "yyyy", "years" }, { "year", "years" }, { "mm", "months" }, { "month", "months" }, { "dd", "days" }, { "day", "days" } };

        public static string Rewrite(string sql)
        {
            // String +: the + beside a literal becomes ||.
            string[] parts = Regex.Split(sql, "('(?:[^']|'')*')");
            for (int i = 0; i < parts.Length; i += 2)
            {
                if (i > 0)
                    parts[i] = Regex.Replace(parts[i], @"^(\s*)\+", "$1||");
                if (i < parts.Length - 1)
                    parts[i] = Regex.Replace(parts[i], @"\+(\s*)$", "||$1");
            }
            sql = string.Concat(parts);
            sql = Regex.Replace(sql, @"\[?\bdbo\]?\.", "", Options);
            sql = Regex.Replace(sql, @"\bTOP\s*\(\s*100\s*\)\s*PERCENT\b", "", Options);
            Match top = Regex.Match(sql, @"^\s*SELECT\s+(DISTINCT\s+)?(TOP\s*\(?\s*(\d+)\s*\)?)", Options);
            if (top.Success)
                sql = sql.Remove(top.Groups[2].Index, top.Groups[2].Length) + "\nLIMIT " + top.Groups[3].Value;
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", Options);
            sql = Regex.Replace(sql, @"\bGETDATE\(\)\s*-\s*(\d+)", "datetime('now', 'localtime', '-$1 days')", Options);
            sql = Regex.Replace(sql, @"\bGETDATE\(\)", "datetime('now', 'localtime')", Options);
            sql = Regex.Replace(sql, @"\busr_func_get_mbr_cycle_dates\(\s*1\s*\)", "datetime('now', 'localtime', 'start of year')", Options);
            sql = Regex.Replace(sql, @"\busr_func_get_mbr_cycle_dates\(\s*2\s*\)", "datetime('now', 'localtime', 'start of year', '+1 years', '-1 days')", Options);
            sql = Calls(sql, "DATEDIFF", a => "(CAST(strftime('%Y', " + Date(a[2]) + ") AS integer) - CAST(strftime('%Y', " + Date(a[1]) + ") AS integer))");
            sql = Calls(sql, "DATEADD", a => "datetime(" + Date(a[2]) + ", (" + a[1] + ") || ' " + Units[a[0].Trim()] + "')");
            sql = Regex.Replace(sql, @"\bCOLLATE\s+(\w+)", m => m.Value.ToUpper().Contains("_CI") ? "COLLATE NOCASE" : "", Options);
            sql = Regex.Replace(sql, @"\(\s*SELECT\s+(DISTINCT\s*)?(.*?)\s+(FROM\b.*?)\s*FOR\s+XML\s+PATH\(''\)(\s*,\s*ELEMENTS)?\s*\)",
                "(SELECT group_concat(v, '') FROM (SELECT $1$2 AS v $3))", Options);
            // JOIN a JOIN b ON x ON y  ->  JOIN (a JOIN b ON x) ON y
            Match nested = Regex.Match(sql, @"\bJOIN\s+(?=[\w\[\]. ]+?\s+((RIGHT|LEFT|INNER|FULL)\s+)?(OUTER\s+)?JOIN\b)", Options);
            if (nested.Success)
            {
                int end = nested.Index + nested.Length;
                Match on = Regex.Match(sql.Substring(end), @"\bON\b.*?\b(ON)\b", Options);
                sql = sql.Substring(0, end) + "(" + sql.Substring(end, on.Groups[1].Index) + ") " + sql.Substring(end + on.Groups[1].Index);
            }
            return sql;
        }

        /// <summary>A date argument: a number counts days from 1900-01-01, as in T-SQL.</summary>
        static string Date(string argument)
        {
            return Regex.IsMatch(argument.Trim(), @"^-?\d+$") ? "datetime('1900-01-01', '" + argument.Trim() + " days')" : argument;
        }

        /// <summary>Rewrites each call name(a, b, ...) with its arguments, inner calls first.</summary>
        static string Calls(string sql, string name, Func<string[], string> rewrite)
        {
            Match call = Regex.Match(sql, @"\b" + name + @"\s*\(", Options);
            if (!call.Success)
                return sql;
            var arguments = new List<string>();
            int depth = 0, start = call.Index + call.Length, i = start;
            for (; depth >= 0; i++)
            {
                depth += sql[i] == '(' ? 1 : sql[i] == ')' ? -1 : 0;
                if (depth < 0 || (sql[i] == ',' && depth == 0))
                {
                    arguments.Add(Calls(sql.Substring(start, i - start), name, rewrite));
                    start = i + 1;
                }
            }
            return sql.Substring(0, call.Index) + rewrite(arguments.ToArray()) + Calls(sql.Substring(i), name, rewrite);
        }
    }
}
