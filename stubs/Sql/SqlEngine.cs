// Stand-in for the SQL Server databases behind the code (the shop database that ShopDatabase serves over TDS, and
// the vendor API's database): SQLite through Mono's own Mono.Data.Sqlite.
// - The database file is SqlEngine.DatabasePath, by default the appSettings value "StubDatabase". A missing file is
//   created from sql/schema.sql (folder SqlFolder, by default "sql" beside the program); Reset() starts it afresh.
// - A stored procedure is the file sql/<name>.sql, run as one batch with the call's parameters bound by name (@Name).
//   Each SELECT in it gives a result set; RowsAffected counts the rows its INSERT/UPDATE/DELETE statements changed.
// - Output parameters: a SELECT whose columns are all named "@<parameter>", e.g. SELECT 1 AS "@opreturn_status",
//   is no result set: its first row gives those output values.
// - Tests put rows in with Execute("INSERT INTO ... VALUES (@a, ...)", parameters).
// - Session(body) runs several calls on one connection in one transaction (the vendor API's calls, with the tables
//   that it fills from its stored rows before and reads back after).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Stubs
{
    /// <summary>What one call gives back: its result sets, the rows it changed and its output values.</summary>
    public class SqlResult
    {
        public List<DataTable> Tables = new List<DataTable>();
        public int RowsAffected;
        public Dictionary<string, object> Outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }

    public static class SqlEngine
    {
        public static string DatabasePath = ConfigurationManager.AppSettings["StubDatabase"];
        public static string SqlFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql");
        static readonly object Gate = new object();
        [ThreadStatic] static SqliteConnection current;

        /// <summary>Runs the body's calls on one connection in one transaction (a session's own, within a session).</summary>
        public static T Session<T>(Func<T> body)
        {
            lock (Gate)
            {
                if (current != null)
                    return body();
                using (current = Open())
                using (var transaction = current.BeginTransaction())
                    try
                    {
                        T result = body();
                        transaction.Commit();
                        return result;
                    }
                    finally
                    {
                        current = null;
                    }
            }
        }

        /// <summary>Deletes the database file and creates it again from schema.sql.</summary>
        public static void Reset()
        {
            lock (Gate)
            {
                File.Delete(DatabasePath);
                Open().Dispose();
            }
        }

        /// <summary>Runs the procedure file sql/&lt;name&gt;.sql with the given parameters.</summary>
        public static SqlResult RunProcedure(string name, IDictionary<string, object> parameters)
        {
            return Execute(Procedure(name), parameters);
        }

        /// <summary>The procedure file's SQL.</summary>
        public static string Procedure(string name)
        {
            return File.ReadAllText(Path.Combine(SqlFolder, name + ".sql"));
        }

        /// <summary>Whether the SQL has an INSERT, UPDATE or DELETE statement (outside its comments).</summary>
        public static bool Changes(string sql)
        {
            return Regex.IsMatch(Regex.Replace(sql, "--.*", ""), @"\b(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase);
        }

        /// <summary>Runs SQLite SQL (one or more statements) with the parameters bound by name.</summary>
        public static SqlResult Execute(string sql, IDictionary<string, object> parameters = null)
        {
            lock (Gate)
            {
                using (var connection = current == null ? Open() : null)
                using (var command = (connection ?? current).CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (var parameter in parameters ?? new Dictionary<string, object>())
                        command.Parameters.AddWithValue((parameter.Key.StartsWith("@") ? "" : "@") + parameter.Key, parameter.Value ?? DBNull.Value);
                    var result = new SqlResult();
                    using (var reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0)
                                continue;
                            var table = new DataTable();
                            for (int i = 0; i < reader.FieldCount; i++)
                                table.Columns.Add(reader.GetName(i), reader.GetDataTypeName(i) == "" ? typeof(object) : reader.GetFieldType(i));
                            var rows = new List<object[]>();
                            while (reader.Read())
                            {
                                var values = new object[reader.FieldCount];
                                reader.GetValues(values);
                                rows.Add(values);
                            }
                            foreach (DataColumn column in table.Columns)
                            {
                                if (column.DataType != typeof(object))
                                    continue;
                                // A computed column has no declared type: it takes the type of its values (integers
                                // and reals together give double, other mixes string).
                                var types = rows.Select(r => r[column.Ordinal]).Where(v => v != DBNull.Value).Select(v => v.GetType()).Distinct().ToList();
                                column.DataType = types.Count == 1 ? types[0] : types.Count > 0 && types.All(t => t == typeof(long) || t == typeof(double)) ? typeof(double) : typeof(string);
                            }
                            rows.ForEach(r => table.Rows.Add(r));
                            if (table.Columns.Cast<DataColumn>().All(c => c.ColumnName.StartsWith("@")))
                            {
                                foreach (DataColumn column in table.Columns)
                                    result.Outputs[column.ColumnName] = table.Rows.Count > 0 ? table.Rows[0][column] : DBNull.Value;
                            }
                            else
                                result.Tables.Add(table);
                        }
                        while (reader.NextResult());
                        result.RowsAffected = Math.Max(reader.RecordsAffected, 0);
                    }
                    return result;
                }
            }
        }

        static SqliteConnection Open()
        {
            bool create = !File.Exists(DatabasePath);
            var connection = new SqliteConnection("Data Source=" + DatabasePath);
            connection.Open();
            if (create)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(Path.Combine(SqlFolder, "schema.sql"));
                    command.ExecuteNonQuery();
                }
            }
            return connection;
        }
    }
}
