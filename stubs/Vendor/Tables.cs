// Stand-in for the vendor association-management API's database: its tables that hold the same rows as the API's
// collections (sql/schema.sql). Before the vendor SQL runs (Global.App), each such table that it names is filled from
// the stored rows, a row per stored object and each column from the property that holds it (VendorProxy.Read); after
// it ran, the rows that the SQL added, changed or deleted go back to the stored objects. So the collections and the
// given SQL read and write one data set. The other tables (the directory and membership views) are the SQL's alone.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Stubs;
using TIMSS.API.Core;

namespace VendorStandIn
{
    public static class Tables
    {
        /// <summary>A table over the rows of a stored collection, or over a child of each (its child collection's rows,
        /// or one child object); a column that the row lacks is read from the row holding it (or the Via object).</summary>
        sealed class Table
        {
            public readonly string Name, Collection, Child, Via;

            public Table(string name, string collection, string child = null, string via = null)
            {
                Name = name;
                Collection = collection;
                Child = child;
                Via = via;
            }
        }

        static readonly Table[] All =
        {
            new Table("CUSTOMER", "Customers"),
            new Table("CUS_RELATIONSHIP", "CustomerRelationships"),
            new Table("CUS_DEMOGRAPHIC", "CustomerDemographics"),
            new Table("CUS_ADDRESS", "CustomerAddresses"),
            new Table("CUS_ADDRESS_DETAIL", "CustomerAddresses", "Details"),
            new Table("CUS_OPT_IN", "CustomerOptIns"),
            new Table("APP_CODE", "ApplicationCodes"),
            new Table("APP_SUBCODE", "ApplicationSubcodes"),
            new Table("APP_STATE", "ApplicationStates"),
            new Table("PRODUCT", "Products"),
            new Table("MBR_PRODUCT", "Products", "MembershipProduct"),
            new Table("MTG_PRODUCT", "Products", "MeetingProduct"),
            new Table("PRODUCT_RATE", "ProductRateCodes", "PricingList"),
            new Table("TMAR_WEB_PRODUCT_VW", "TmarWebProductViewList"),
            new Table("ORDER_MASTER", "OrderMasters"),
            new Table("ORDER_DETAIL", "OrderDetails", via: "OrderMaster"),
            new Table("ORDER_MBR_ASSOCIATE", "OrderDetails", "MembershipAssociates"),
            new Table("ORD_MEMBERSHIP_INFO_VW", "OrderMembershipInfoViewList"),
        };

        static readonly Dictionary<string, List<string>> columns = new Dictionary<string, List<string>>();

        /// <summary>One row as filled: the stored object, the one holding it, and its column values.</summary>
        sealed class Row
        {
            public VendorProxy Item, Holder;
            public string[] Values;
        }

        /// <summary>Runs vendor SQL (its text given) on the tables it names, filled from the stored rows; when it writes,
        /// its changes go back.</summary>
        public static SqlResult Around(Func<SqlResult> sql, string text)
        {
            bool writes = SqlEngine.Changes(text);
            return SqlEngine.Session(() =>
            {
                Dictionary<Table, List<Row>> filled = All.Where(t => Regex.IsMatch(text, @"\b" + t.Name + @"\b", RegexOptions.IgnoreCase)).ToDictionary(t => t, Fill);
                SqlResult result = sql();
                if (writes)
                    foreach (KeyValuePair<Table, List<Row>> t in filled) ReadBack(t.Key, t.Value);
                return result;
            });
        }

        static List<string> Columns(string table)
        {
            List<string> names;
            if (!columns.TryGetValue(table, out names))
                columns[table] = names = SqlEngine.Execute("PRAGMA table_info(" + table + ")").Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["name"]).ToList();
            return names;
        }

        static IEnumerable<Tuple<VendorProxy, VendorProxy>> Rows(Table t)
        {
            foreach (VendorProxy row in VendorStore.Get(t.Collection).Select(VendorProxy.Of).Where(r => r != null).ToList())
            {
                object o;
                if (t.Child == null)
                {
                    yield return Tuple.Create(row, t.Via != null && row.Bag.TryGetValue(t.Via, out o) ? VendorProxy.Of(o) : null);
                    continue;
                }
                VendorProxy child = VendorProxy.Of(row.Bag.TryGetValue(t.Child, out o) ? o : null);
                if (child == null) continue;
                if (!typeof(IBusinessObjectCollection).IsAssignableFrom(child.Type)) yield return Tuple.Create(child, row);
                else foreach (object item in child.Items.ToList()) yield return Tuple.Create(VendorProxy.Of(item), row);
            }
        }

        static List<Row> Fill(Table t)
        {
            List<string> names = Columns(t.Name);
            SqlEngine.Execute("DELETE FROM " + t.Name);
            string insert = "INSERT INTO " + t.Name + " (rowid, " + string.Join(", ", names) + ") VALUES (@rowid, " + string.Join(", ", names.Select((n, i) => "@c" + i)) + ")";
            List<Row> rows = new List<Row>();
            foreach (Tuple<VendorProxy, VendorProxy> r in Rows(t))
            {
                Dictionary<string, object> values = new Dictionary<string, object> { { "rowid", rows.Count + 1 } };
                for (int i = 0; i < names.Count; i++) values["c" + i] = Value(r.Item1, r.Item2, names[i]);
                SqlEngine.Execute(insert, values);
                rows.Add(new Row { Item = r.Item1, Holder = r.Item2, Values = names.Select((n, i) => Key(values["c" + i])).ToArray() });
            }
            return rows;
        }

        static object Value(VendorProxy item, VendorProxy holder, string column)
        {
            object v = item.Read(column);
            if ((v == null || v as string == "") && holder != null && holder.Column(column) != null) v = holder.Read(column);
            return VendorProxy.SqlValue(v);
        }

        static string Key(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (v is double || v is decimal || v is long || v is int) return Convert.ToDouble(v).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>The SQL's changes to the table: changed columns written to the objects that hold them, new rows added
        /// to the collection (a child row to the row whose columns it names), deleted rows removed.</summary>
        static void ReadBack(Table t, List<Row> filled)
        {
            List<string> names = Columns(t.Name);
            HashSet<long> kept = new HashSet<long>();
            foreach (DataRow now in SqlEngine.Execute("SELECT rowid AS row_id, * FROM " + t.Name).Tables[0].Rows)
            {
                long id = Convert.ToInt64(now["row_id"]);
                if (id > filled.Count)
                {
                    Add(t, now, names);
                    continue;
                }
                kept.Add(id);
                Row r = filled[(int)id - 1];
                for (int i = 0; i < names.Count; i++)
                    if (Key(now[names[i]]) != r.Values[i] && (r.Item.Column(names[i]) != null || r.Holder == null)) r.Item.Write(names[i], Plain(now[names[i]]));
            }
            for (int i = filled.Count; i > 0; i--)
                if (!kept.Contains(i))
                {
                    if (filled[i - 1].Holder == null) VendorStore.Get(t.Collection).Remove(filled[i - 1].Item.Object);
                    else if (filled[i - 1].Item.Parent != null) filled[i - 1].Item.Parent.Items.Remove(filled[i - 1].Item.Object);
                }
        }

        static object Plain(object v)
        {
            return v is DBNull ? null : v;
        }

        static void Add(Table t, DataRow now, List<string> names)
        {
            if (t.Child == null)
            {
                VendorProxy row = VendorProxy.NewRow(t.Collection);
                foreach (string name in names.Where(n => !(now[n] is DBNull))) row.Write(name, now[name]);
                VendorStore.Put(t.Collection, row.Object);
                return;
            }
            foreach (VendorProxy holder in VendorStore.Get(t.Collection).Select(VendorProxy.Of).Where(r => r != null))
            {
                PropertyInfo pi = holder.FindProperty(t.Child);
                VendorProxy children = pi == null ? null : VendorProxy.Of(pi.GetValue(holder.Object));
                if (children == null || !typeof(IBusinessObjectCollection).IsAssignableFrom(children.Type)) return;
                VendorProxy probe = new VendorProxy(children.ElementType);
                List<string> keys = names.Where(n => probe.Column(n) == null && holder.Column(n) != null).ToList();
                if (!keys.All(n => Key(now[n]) == Key(Value(holder, null, n)))) continue;
                VendorProxy child = VendorProxy.Of(children.AddNew());
                child.IsStored = true;
                foreach (string name in names.Where(n => !keys.Contains(n) && !(now[n] is DBNull))) child.Write(name, now[name]);
                return;
            }
        }
    }
}
