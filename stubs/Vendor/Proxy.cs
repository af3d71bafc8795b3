// Stand-in for the vendor association-management API: the generic engine. One RealProxy serves every
// declared vendor interface: properties live in a bag, collections hold rows, Fill reads and Save writes
// the in-memory VendorStore by collection name, and server operations are handlers by method name.
// As from the server, a read hands out copies of the stored objects (Fill, a copy's child objects); only Save
// writes a copy's changes back. Filters name properties or the database's columns (ORDER_NO: OrderNumber); a
// column that no property holds is an error. Validation rules (Rules) add issues when an object is validated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using TIMSS.API.Core;
using TIMSS.API.Core.Validation;
using TIMSS.Enumerations;

namespace VendorStandIn
{
    /// <summary>The in-memory data of the stand-in: rows by collection name.</summary>
    public static class VendorStore
    {
        internal static readonly Dictionary<string, List<object>> Rows = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        /// <summary>What the server also does when rows of the named collection are saved (the saved and the removed rows).</summary>
        public static readonly Dictionary<string, Action<List<VendorProxy>, List<VendorProxy>>> Saved = new Dictionary<string, Action<List<VendorProxy>, List<VendorProxy>>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Views: collections whose rows are computed from the stored data when read, by collection name.</summary>
        public static readonly Dictionary<string, Func<IEnumerable<object>>> Views = new Dictionary<string, Func<IEnumerable<object>>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, long> ids = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The stored rows of a collection (the live list).</summary>
        public static List<object> Get(string collectionName)
        {
            List<object> rows;
            if (!Rows.TryGetValue(collectionName, out rows)) Rows[collectionName] = rows = new List<object>();
            return rows;
        }

        /// <summary>Stores a row in a collection, as a server operation writes it (a copy's changes go to its stored row).</summary>
        public static object Put(string collectionName, object row)
        {
            object stored = VendorProxy.Store(row, new Dictionary<VendorProxy, VendorProxy>());
            List<object> rows = Get(collectionName);
            if (!rows.Contains(stored)) rows.Add(stored);
            return stored;
        }

        /// <summary>Forgets all data and the card approval (for tests).</summary>
        public static void Reset()
        {
            Rows.Clear();
            ids.Clear();
            VendorProxy.ApproveCards = false;
        }

        internal static void SeeId(string idName, object value)
        {
            long n, last;
            if (value != null && long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out n) && (!ids.TryGetValue(idName, out last) || n > last)) ids[idName] = n;
        }

        internal static long NextId(string idName)
        {
            long last;
            ids.TryGetValue(idName, out last);
            return ids[idName] = last + 1;
        }
    }

    /// <summary>One business object or collection of the vendor API, castable to any vendor interface.</summary>
    public class VendorProxy : RealProxy, IRemotingTypeInfo
    {
        /// <summary>Server operations by method name (also "get_X" to compute a property).</summary>
        public static readonly Dictionary<string, Func<VendorProxy, object[], object>> Handlers = new Dictionary<string, Func<VendorProxy, object[], object>>();
        /// <summary>The card processor: AuthorizeCreditCard approves only when a test sets this.</summary>
        public static bool ApproveCards;
        /// <summary>Validation rules: each may add issues to the object being validated (or its rows).</summary>
        public static readonly List<Action<VendorProxy, bool>> Rules = new List<Action<VendorProxy, bool>>();

        public Type Type;
        /// <summary>The stored object that this copy was read from or saved to.</summary>
        public VendorProxy Origin;
        /// <summary>Part of the stored data (VendorStore), never handed out itself.</summary>
        public bool IsStored;
        /// <summary>Changed since it was read or saved: Save writes only the changed objects' values.</summary>
        public bool Dirty;
        /// <summary>The collection whose row this is.</summary>
        public VendorProxy Parent;
        /// <summary>The object, and its property, that this child object was made for on first read.</summary>
        VendorProxy owner;
        string ownerProperty;
        public string Name;
        public readonly Dictionary<string, object> Bag = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public readonly List<object> Items = new List<object>();
        public readonly Filters Filter = new Filters();
        public readonly Issues Issues = new Issues();
        public readonly SortProperties SortProperties = new SortProperties();
        internal readonly List<object> removed = new List<object>();
        readonly HashSet<Type> types = new HashSet<Type>();
        object proxy;

        static VendorProxy()
        {
            Handlers["AuthorizeCreditCard"] = (p, a) => ApproveCards;
            // A line's CCInfo is the first row of its "CCInfo" child collection, null until one is added.
            Handlers["get_CCInfo"] = (p, a) => Of(p.Child("CCInfo", typeof(IBusinessObjectCollection))).Items.FirstOrDefault();
            Server.Register();
        }

        public VendorProxy(Type type, string name = null) : base(typeof(MarshalByRefObject))
        {
            Type = type;
            Name = name;
            if (type != null) types.Add(type);
            Type known;
            if (name != null && VendorStore.Types.TryGetValue(name, out known) && type.IsAssignableFrom(known)) { Type = known; types.Add(known); }
        }

        public object Object { get { return proxy ?? (proxy = GetTransparentProxy()); } }

        public static object New(Type type, string name = null) { return new VendorProxy(type, name).Object; }

        public static T New<T>(string name = null) { return (T)New(typeof(T), name); }

        public static VendorProxy Of(object o)
        {
            return o != null && RemotingServices.IsTransparentProxy(o) ? RemotingServices.GetRealProxy(o) as VendorProxy : null;
        }

        /// <summary>A property by name, as callers read it (bag, "...String" forms, declared default).</summary>
        public object this[string property]
        {
            get { return GetValue(property); }
            set
            {
                Bag[property] = value is DBNull ? null : value;
                Dirty = true;
            }
        }

        public Type ElementType { get { return ElementOf(Type); } }

        public object AddNew()
        {
            object item = New(ElementType);
            Items.Add(item);
            Of(item).Parent = this;
            Dirty = true;
            return item;
        }

        public void AddIssue(string key, string message, IssueSeverityEnum severity = IssueSeverityEnum.Error, params string[] responses)
        {
            Issues.Add(new Issue(key, message, severity, responses));
        }

        // ---- IRemotingTypeInfo: castable to every vendor interface (BCL interfaces other than IEnumerable are refused,
        // so that LINQ enumerates instead of taking the proxy for a typed list).
        public string TypeName { get { return Type == null ? null : Type.FullName; } set { } }

        public bool CanCastTo(Type t, object o)
        {
            if (!IsVendor(t) && t != typeof(IEnumerable)) return false;
            Retype(t);
            return true;
        }

        void Retype(Type t)
        {
            if (t == null || !IsVendor(t)) return;
            types.Add(t);
            if (t.IsInterface && (Type == null || (Type != t && Type.IsAssignableFrom(t))))
            {
                Type = t;
                if (Name != null && typeof(IBusinessObjectCollection).IsAssignableFrom(t)) VendorStore.Types[Name] = t;
            }
        }

        static bool IsVendor(Type t)
        {
            return (t.IsInterface || typeof(MarshalByRefObject).IsAssignableFrom(t)) && (t.Namespace == null || !t.Namespace.StartsWith("System", StringComparison.Ordinal));
        }

        static object Retyped(object o, Type t)
        {
            VendorProxy p = Of(o);
            if (p != null) p.Retype(t);
            return o;
        }

        // ---- dispatch
        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            MethodInfo m = (MethodInfo)call.MethodBase;
            object[] args = call.Args;
            try
            {
                object ret = Dispatch(m, args);
                return new ReturnMessage(ConvertTo(ret, m.ReturnType), args, args.Length, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e, call);
            }
        }

        object Dispatch(MethodInfo m, object[] a)
        {
            string name = m.Name;
            Type rt = m.ReturnType;
            if (m.DeclaringType == typeof(object))
            {
                switch (name)
                {
                    case "GetHashCode": return RuntimeHelpers.GetHashCode(this);
                    case "Equals": return ReferenceEquals(Object, a[0]);
                    case "ToString": return Type == null ? "VendorProxy" : Type.Name;
                    case "GetType": return Type;
                    default: return null;
                }
            }
            if (m.IsSpecialName && name.StartsWith("set_", StringComparison.Ordinal)) Dirty = true;
            Func<VendorProxy, object[], object> handler;
            if (Handlers.TryGetValue(name, out handler)) return Retyped(Out(handler(this, a)), rt);

            if (rt == typeof(IIssuesCollection)) return name == "get_ValidationIssuesForMe" ? Issues : AllIssues();
            if (m.IsSpecialName && name.StartsWith("get_", StringComparison.Ordinal))
            {
                string prop = name.Substring(4);
                if (prop == "Item" && a.Length == 1 && a[0] is int) return Retyped(Row((int)a[0]), rt);
                if (prop == "Item" && a.Length == 1 && a[0] is string)
                {
                    if (m.DeclaringType == typeof(IChildCollections)) return Child((string)a[0], rt);
                    return GetValue(Known((string)a[0]));
                }
                if (a.Length > 0) return Default(rt);
                switch (prop)
                {
                    case "Count": return Items.Count;
                    case "Filter": return Filter;
                    case "SortProperties": return SortProperties;
                    case "SourceRow":
                    case "Children": return Object;
                    case "Guid":
                        if (!Bag.ContainsKey("Guid")) Bag["Guid"] = System.Guid.NewGuid().ToString();
                        break;
                }
                return Child(prop, rt);
            }
            if (m.IsSpecialName && name.StartsWith("set_", StringComparison.Ordinal))
            {
                string prop = name.Substring(4);
                object v = a[a.Length - 1];
                if (prop == "Item" && a.Length == 2 && a[0] is string) prop = Column((string)a[0]) ?? PropertyForm((string)a[0]);
                if (v is DBNull) v = null;
                if (v is ICode || m.GetParameters()[a.Length - 1].ParameterType == typeof(ICode))
                {
                    Bag.Remove(prop);
                    Bag[prop + "String"] = v == null ? null : ((ICode)v).Code;
                }
                else Bag[prop] = v;
                return null;
            }
            switch (name)
            {
                case "GetEnumerator":
                    if (rt.IsGenericType)
                    {
                        MethodInfo cast = typeof(Enumerable).GetMethod("Cast").MakeGenericMethod(rt.GetGenericArguments()[0]);
                        return ((IEnumerable)cast.Invoke(null, new object[] { Rows() })).GetEnumerator();
                    }
                    return Rows().GetEnumerator();
                case "Fill": Fill(m, a); return true;
                case "AddNew": return Retyped(AddNew(), rt);
                case "CreateNew": return New(rt.IsInterface && rt != typeof(IBusinessObject) ? rt : ElementType);
                case "Add":
                    if (a.Length == 1 && Of(a[0]) != null) { Items.Add(a[0]); Of(a[0]).Parent = this; Dirty = true; return null; }
                    break;
                case "Contains": if (a.Length == 1) return Items.Contains(a[0]); break;
                case "Remove": if (a.Length == 1 && Items.Remove(a[0])) { removed.Add(a[0]); Dirty = true; } return true;
                case "RemoveAt": removed.Add(Items[(int)a[0]]); Items.RemoveAt((int)a[0]); Dirty = true; return null;
                case "RemoveAll": removed.AddRange(Items); Items.Clear(); Dirty = true; return null;
                case "Clear": Items.Clear(); Dirty = true; return null;
                case "ClearAll": Items.Clear(); removed.Clear(); Filter.Clear(); SortProperties.Clear(); Bag.Remove("IsFilled"); return null;
                case "CopyTo": Items.ToArray().CopyTo((Array)a[0], (int)a[1]); return null;
                case "Save": return Valid(true) && Save();
                case "Validate":
                case "IsValid": return Valid();
                case "Sort": Sort(a); return null;
                case "FindObject": return Retyped(Rows().FirstOrDefault(r => Matches(r, new Condition((string)a[0], QueryOperatorEnum.Equals, Text(a[1])))), rt);
            }
            return Default(rt);
        }

        /// <summary>Valid while every error issue of the object, its rows and child collections has a response, after the
        /// rules have run (saving: the rules also do what the responses to their issues ask).</summary>
        public bool Valid(bool saving = false)
        {
            foreach (Action<VendorProxy, bool> rule in Rules) rule(this, saving);
            return AllIssues().All(i => i.Severity != IssueSeverityEnum.Error || i.Responded);
        }

        /// <summary>The object and every object reachable from it through its rows and properties.</summary>
        public List<VendorProxy> Graph()
        {
            List<VendorProxy> all = new List<VendorProxy> { this };
            HashSet<VendorProxy> seen = new HashSet<VendorProxy> { this };
            for (int i = 0; i < all.Count; i++)
                foreach (VendorProxy p in all[i].Items.Concat(all[i].Bag.Values).Select(Of))
                    if (p != null && seen.Add(p)) all.Add(p);
            return all;
        }

        // ---- copies: what a read hands out, and what Save writes back
        /// <summary>A deep copy of the object (its child objects and rows too) that remembers what it was copied from.</summary>
        public static object Copy(object o, Dictionary<VendorProxy, VendorProxy> memo = null)
        {
            VendorProxy p = Of(o), c;
            if (p == null) return o;
            memo = memo ?? new Dictionary<VendorProxy, VendorProxy>();
            if (memo.TryGetValue(p, out c)) return c.Object;
            memo[p] = c = new VendorProxy(p.Type, p.Name) { Origin = p.IsStored ? p : p.Origin };
            c.types.UnionWith(p.types);
            foreach (IIssue i in p.Issues) c.Issues.Add(i);
            foreach (KeyValuePair<string, object> v in p.Bag.ToList()) c.Bag[v.Key] = Copy(v.Value, memo);
            foreach (object item in p.Items.ToList())
            {
                object copy = Copy(item, memo);
                c.Items.Add(copy);
                Of(copy).Parent = c;
            }
            return c.Object;
        }

        /// <summary>Writes a copy (its child objects and rows too) into the stored object it came from, or a new stored
        /// object; returns the stored object. Only what changed since the read is written: a new or changed object's
        /// values and rows, an unchanged object's new child objects; stored rows that the copy did not remove stay. A
        /// child collection that is a stored collection of its own (it has a name) is left to its own Save.</summary>
        public static object Store(object o, Dictionary<VendorProxy, VendorProxy> memo)
        {
            VendorProxy p = Of(o), t;
            if (p == null || p.IsStored) return o;
            if (memo.TryGetValue(p, out t)) return t.Object;
            bool whole = p.Origin == null || p.Dirty;
            t = p.Origin ?? new VendorProxy(p.Type, p.Name) { IsStored = true };
            p.Origin = t;
            p.Dirty = false;
            memo[p] = t;
            t.Type = p.Type;
            t.types.UnionWith(p.types);
            Dictionary<string, object> bag = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, object> v in p.Bag.ToList())
                if (Of(v.Value) == null || Of(v.Value).Name == null || !typeof(IBusinessObjectCollection).IsAssignableFrom(Of(v.Value).Type))
                    if ((whole && Of(v.Value) == null) || (Of(v.Value) != null && !Untouched(Of(v.Value))))
                    {
                        object was;   // a child made on this copy goes into the stored one made meanwhile
                        if (Of(v.Value) != null && Of(v.Value).Origin == null && t.Bag.TryGetValue(v.Key, out was) && Of(was) != null && Of(was).IsStored) Of(v.Value).Origin = Of(was);
                        bag[v.Key] = Store(v.Value, memo);
                    }
            List<object> items = p.Items.Select(i => Store(i, memo)).ToList();
            if (whole) foreach (string key in t.Bag.Keys.Where(k => Of(t.Bag[k]) == null).ToList()) t.Bag.Remove(key);
            foreach (KeyValuePair<string, object> v in bag) t.Bag[v.Key] = v.Value;
            if (!whole) return t.Object;
            // a stored row that the copy neither holds nor removed stays (written meanwhile, e.g. by the vendor SQL)
            HashSet<object> read = new HashSet<object>(items.Concat(p.Gone().Select(r => r.Object)));
            items.AddRange(t.Items.Where(i => !read.Contains(i)));
            p.removed.Clear();
            t.Items.Clear();
            t.Items.AddRange(items);
            foreach (object i in items) Of(i).Parent = t;
            return t.Object;
        }

        /// <summary>A child object made on first read and never changed: nothing to store (it leaves the stored one).</summary>
        static bool Untouched(VendorProxy p, HashSet<VendorProxy> seen = null)
        {
            seen = seen ?? new HashSet<VendorProxy>();
            return !seen.Add(p) || (p.Origin == null && !p.IsStored && !p.Dirty && p.Items.Count == 0 && p.Bag.Values.All(v => Of(v) != null && Untouched(Of(v), seen)));
        }

        /// <summary>What a read of this (a copy, or a new object) hands out: a copy in place of a stored object.</summary>
        object Out(object v)
        {
            VendorProxy p = Of(v);
            return p != null && p.IsStored && !IsStored ? Copy(v) : v;
        }

        object Row(int index)
        {
            object v = Out(Items[index]);
            if (!ReferenceEquals(v, Items[index])) { Items[index] = v; Of(v).Parent = this; }
            return v;
        }

        List<object> Rows()
        {
            for (int i = 0; i < Items.Count; i++) Row(i);
            return Items.ToList();
        }

        Issues AllIssues()
        {
            Issues all = new Issues();
            CollectIssues(all, new HashSet<VendorProxy>());
            return all;
        }

        void CollectIssues(Issues all, HashSet<VendorProxy> seen)
        {
            if (!seen.Add(this)) return;
            foreach (IIssue i in Issues) all.Add(i);
            foreach (object o in Items.Concat(Bag.Values))
            {
                VendorProxy p = Of(o);
                if (p != null && (Items.Contains(o) || p.Items.Count > 0)) p.CollectIssues(all, seen);
            }
        }

        // ---- properties
        object Child(string prop, Type rt)
        {
            object v;
            if (Bag.TryGetValue(prop, out v))
            {
                if (!ReferenceEquals(Out(v), v)) Bag[prop] = v = Out(v);
                return Retyped(v, rt);
            }
            if (rt == typeof(ICode)) return new CodeValue(this, prop);
            if (rt == typeof(string)) return GetValue(prop);
            if (IsVendor(rt))
            {
                VendorProxy child = new VendorProxy(rt) { owner = this, ownerProperty = prop, IsStored = IsStored };
                Bag[prop] = child.Object;
                return child.Object;
            }
            return GetValue(prop);
        }

        /// <summary>A property's value: the bag, the "...String" twin of a code, or the declared type's default (empty text
        /// for text never set).</summary>
        public object GetValue(string prop)
        {
            object v;
            if (Bag.TryGetValue(prop, out v)) return v;
            if (Bag.TryGetValue(prop + "String", out v)) return v;
            if (prop.EndsWith("String", StringComparison.Ordinal) && Bag.TryGetValue(prop.Substring(0, prop.Length - 6), out v)) return v is ICode ? ((ICode)v).Code : v;
            PropertyInfo pi = FindProperty(prop);
            return pi == null || pi.PropertyType == typeof(ICode) ? null : pi.PropertyType == typeof(string) ? "" : Default(pi.PropertyType, false);
        }

        internal PropertyInfo FindProperty(string prop)
        {
            foreach (Type t in types)
                foreach (Type i in new[] { t }.Concat(t.GetInterfaces()))
                {
                    PropertyInfo pi = i.GetProperties().FirstOrDefault(p => string.Equals(p.Name, prop, StringComparison.OrdinalIgnoreCase));
                    if (pi != null) return pi;
                }
            return null;
        }

        static readonly Dictionary<string, string> Words = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "NO", "Number" }, { "CUS", "Customer" }, { "DESCR", "Description" } };

        /// <summary>A database column's name in property form (ORDER_LINE_NO: ORDERLINENumber; names compare without case).</summary>
        static string PropertyForm(string column)
        {
            if (column.IndexOf('_') < 0 && column != column.ToUpperInvariant()) return column;
            return string.Concat(column.Split('_').Select(w => Words.TryGetValue(w, out string word) ? word : w));
        }

        /// <summary>The property that holds a property or database column (LINE_STATUS_CODE: LineStatusCode or its
        /// "...String" twin), declared by the object's type or set on it; null when none holds it.</summary>
        internal string Column(string column)
        {
            string name = PropertyForm(column.Trim());
            foreach (string n in new[] { name, name + "String" })
            {
                PropertyInfo pi = FindProperty(n);
                if (pi != null) return pi.Name;
                if (Bag.ContainsKey(n)) return n;
            }
            return null;
        }

        /// <summary>A database column's value from the property that holds it (computed members too); null when none does.</summary>
        internal object Read(string column)
        {
            string prop = Column(column);
            PropertyInfo pi = prop == null ? null : FindProperty(prop);
            object v = prop == null ? null : pi != null && pi.GetIndexParameters().Length == 0 ? pi.GetValue(Object) : GetValue(prop);
            return v is ICode ? ((ICode)v).Code : v;
        }

        /// <summary>Sets the property that holds a database column (a code's "...String" twin) to the column's value.</summary>
        internal void Write(string column, object value)
        {
            string prop = Column(column) ?? PropertyForm(column);
            PropertyInfo pi = FindProperty(prop);
            if (pi != null && pi.PropertyType == typeof(ICode)) prop += "String";
            this[prop] = pi == null || pi.PropertyType == typeof(ICode) ? value : ConvertTo(value, pi.PropertyType);
        }

        /// <summary>A new row for the named collection, of its rows' type.</summary>
        internal static VendorProxy NewRow(string collectionName)
        {
            Type type;
            VendorStore.Types.TryGetValue(collectionName, out type);
            return new VendorProxy(type == null ? typeof(IBusinessObject) : ElementOf(type));
        }

        /// <summary>Column(column), or the server's error for a column that no property holds.</summary>
        string Known(string column)
        {
            string name = Column(column);
            if (name == null) throw new ArgumentException("Invalid column name '" + column + "'.");
            return name;
        }

        object Default(Type t, bool makeObjects = true)
        {
            if (t == typeof(void)) return null;
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (makeObjects && IsVendor(t)) return New(t);
            return null;
        }

        static Type ElementOf(Type t)
        {
            if (t == null) return typeof(IBusinessObject);
            MethodInfo best = null;
            foreach (Type i in new[] { t }.Concat(t.GetInterfaces()))
                foreach (MethodInfo mi in i.GetMethods())
                    if (mi.Name == "get_Item" && mi.GetParameters().Length == 1 && mi.GetParameters()[0].ParameterType == typeof(int)
                        && (best == null || best.DeclaringType.IsAssignableFrom(mi.DeclaringType)))
                        best = mi;
            return best == null || !best.ReturnType.IsInterface ? typeof(IBusinessObject) : best.ReturnType;
        }

        internal static object ConvertTo(object v, Type t)
        {
            if (t == typeof(void)) return null;
            if (v == null || v is DBNull) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t.IsInstanceOfType(v)) return v;
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            if (v is ICode) v = ((ICode)v).Code;
            if (t == typeof(ICode)) return new CodeValue(null, null) { Value = Convert.ToString(v, CultureInfo.InvariantCulture) };
            if (u == typeof(string)) return Convert.ToString(v, CultureInfo.InvariantCulture);
            if (u == typeof(bool) && v is string) return Flag((string)v);
            if (u.IsEnum) return v is string ? Enum.Parse(u, (string)v, true) : Enum.ToObject(u, v);
            if (v is string && ((string)v).Length == 0 && u.IsValueType) return Activator.CreateInstance(u);
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(u)) return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
            return v;
        }

        static bool Flag(string s)
        {
            s = s.Trim();
            return s.Equals("Y", StringComparison.OrdinalIgnoreCase) || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1";
        }

        // ---- collections
        void Fill(MethodInfo m, object[] a)
        {
            List<Condition> conditions = Filter.Conditions.ToList();
            ParameterInfo[] ps = m.GetParameters();
            for (int i = 0; i < ps.Length; i++)
                if (ps[i].ParameterType != typeof(bool) && ps[i].ParameterType != typeof(System.Data.DataSet))
                    conditions.Add(new Condition(char.ToUpperInvariant(ps[i].Name[0]) + ps[i].Name.Substring(1), QueryOperatorEnum.Equals, Text(a[i])));
            if (Name != null)
            {
                Items.Clear();
                Dictionary<VendorProxy, VendorProxy> memo = new Dictionary<VendorProxy, VendorProxy>();
                Func<IEnumerable<object>> view;
                IEnumerable<object> source = VendorStore.Views.TryGetValue(Name, out view) ? view() : VendorStore.Get(Name);
                foreach (object r in source.Where(r => conditions.All(c => Matches(r, c))).ToList())
                {
                    object copy = Copy(r, memo);
                    Items.Add(copy);
                    Of(copy).Parent = this;
                }
            }
            removed.Clear();
            Dirty = false;
            Bag["IsFilled"] = true;
            if (SortProperties.List.Count > 0) Sort(new object[] { SortProperties.List.ToArray() });
        }

        /// <summary>The rows removed from this collection, as the stored rows they were read from.</summary>
        IEnumerable<VendorProxy> Gone()
        {
            return removed.Select(r => Of(r) != null && Of(r).Origin != null ? Of(r).Origin : Of(r)).Where(r => r != null);
        }

        /// <summary>Writes the rows into the store: a named collection's rows are its stored rows (removed rows leave
        /// it); another collection's changes go to the stored collection or rows it was read from.</summary>
        public bool Save()
        {
            SaveRows(this);
            Dictionary<VendorProxy, VendorProxy> memo = new Dictionary<VendorProxy, VendorProxy>();
            if (Name != null)
            {
                List<object> rows = VendorStore.Get(Name);
                List<VendorProxy> gone = Gone().Where(r => rows.Remove(r.Object)).ToList();
                List<VendorProxy> saved = new List<VendorProxy>();
                foreach (object r in Items)
                {
                    object stored = Store(r, memo);
                    if (!rows.Contains(stored)) rows.Add(stored);
                    saved.Add(Of(stored));
                }
                Action<List<VendorProxy>, List<VendorProxy>> also;
                if (VendorStore.Saved.TryGetValue(Name, out also)) also(saved, gone);
            }
            else if (Origin != null) Store(Object, memo);
            else if (owner != null && owner.Origin != null) owner.Origin.Bag[ownerProperty] = Store(Object, memo);
            else foreach (object r in Items.Where(r => Of(r) != null && Of(r).Origin != null)) Store(r, memo);
            removed.Clear();
            return true;
        }

        static void SaveRows(VendorProxy coll)
        {
            foreach (object r in coll.Items)
            {
                VendorProxy row = Of(r);
                if (row == null) continue;
                string id = IdProperty(row, coll.Name);
                if (id != null)
                {
                    object v = row.GetValue(id);
                    if (v == null || Text(v) == "" || Text(v) == "0") row.Bag[id] = ConvertTo(VendorStore.NextId(id), row.FindProperty(id).PropertyType);
                    else VendorStore.SeeId(id, v);
                }
                foreach (object child in row.Bag.Values.ToList())
                {
                    VendorProxy c = Of(child);
                    // A child collection that stands for a stored collection (it has a name) is saved to the store with its
                    // owner; its new rows take the owner's customer ids.
                    if (c != null && c.Name != null && (c.removed.Count > 0 || c.Items.Count > 0))
                    {
                        foreach (VendorProxy r2 in c.Items.Select(Of).Where(x => x != null && Text(x.GetValue("MasterCustomerId")) == "" && Text(row.GetValue("MasterCustomerId")) != ""))
                        {
                            r2["MasterCustomerId"] = row.GetValue("MasterCustomerId");
                            r2["SubCustomerId"] = row.GetValue("SubCustomerId");
                        }
                        c.Save();
                    }
                    else if (c != null && c.Name == null && c.Items.Count > 0) SaveRows(c);
                }
            }
        }

        static string IdProperty(VendorProxy row, string collectionName)
        {
            List<string> names = new List<string>();
            if (row.Type != null && row.Type != typeof(IBusinessObject))
                names.Add((Regex.IsMatch(row.Type.Name, "^I[A-Z]") && row.Type.IsInterface ? row.Type.Name.Substring(1) : row.Type.Name) + "Id");
            if (collectionName != null)
            {
                string s = collectionName;
                s = s.EndsWith("ies") ? s.Substring(0, s.Length - 3) + "y" : s.EndsWith("sses") ? s.Substring(0, s.Length - 2) : s.EndsWith("s") ? s.Substring(0, s.Length - 1) : s;
                names.Add(s + "Id");
            }
            return names.Select(n => row.FindProperty(n)).Where(p => p != null).Select(p => p.Name).FirstOrDefault();
        }

        void Sort(object[] a)
        {
            List<Tuple<string, bool>> keys = new List<Tuple<string, bool>>();
            if (a.Length >= 1 && a[0] is string) keys.Add(Tuple.Create((string)a[0], a.Length > 1 && a[1] is ListSortDirection && (ListSortDirection)a[1] == ListSortDirection.Descending));
            else if (a.Length == 1 && a[0] is string[]) keys.AddRange(((string[])a[0]).Select(s => Tuple.Create(s, false)));
            else if (a.Length == 1 && a[0] is IEnumerable)
                foreach (TIMSS.ISortPropertyInfo s in (IEnumerable)a[0]) keys.Add(Tuple.Create(s.PropertyName, s.SortDirection == SortDirection.Descending));
            if (keys.Count == 0) return;
            IOrderedEnumerable<object> sorted = null;
            foreach (Tuple<string, bool> k in keys)
            {
                string prop = k.Item1;
                Func<object, object> key = r => Value(r, prop);
                sorted = sorted == null ? (k.Item2 ? Items.OrderByDescending(key, Comparer) : Items.OrderBy(key, Comparer))
                                        : (k.Item2 ? sorted.ThenByDescending(key, Comparer) : sorted.ThenBy(key, Comparer));
            }
            List<object> list = sorted.ToList();
            Items.Clear();
            Items.AddRange(list);
        }

        static readonly IComparer<object> Comparer = Comparer<object>.Create((x, y) =>
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            if (x.GetType() == y.GetType() && x is IComparable) return ((IComparable)x).CompareTo(y);
            decimal dx, dy;
            if (decimal.TryParse(Text(x), NumberStyles.Any, CultureInfo.InvariantCulture, out dx) && decimal.TryParse(Text(y), NumberStyles.Any, CultureInfo.InvariantCulture, out dy)) return dx.CompareTo(dy);
            return string.Compare(Text(x), Text(y), StringComparison.OrdinalIgnoreCase);
        });

        /// <summary>A row's value of a property or column (computed members too); known: an error when no property holds it.</summary>
        static object Value(object row, string prop, bool known = false)
        {
            VendorProxy p = Of(row);
            if (p == null) return null;
            if (known) p.Known(prop);
            return p.Column(prop) != null ? p.Read(prop) : p.GetValue(prop);
        }

        internal static string Text(object v)
        {
            if (v == null || v is DBNull) return "";
            if (v is ICode) return ((ICode)v).Code ?? "";
            if (v is bool) return (bool)v ? "Y" : "N";
            if (v is DateTime) return ((DateTime)v).ToString("s", CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        internal static bool Matches(object row, Condition c)
        {
            if (c.Sql != null) return SqlMatches(row, c.Sql);
            if (c.Property == null) return true;
            object v = Value(row, c.Property, true);
            string text = Text(v).Trim(), want = (c.Value ?? "").Trim();
            switch (c.Operator)
            {
                case QueryOperatorEnum.NotEqualTo: return !Same(v, text, want);
                case QueryOperatorEnum.IsEmpty: return text.Length == 0;
                case QueryOperatorEnum.Contains: return text.IndexOf(want, StringComparison.OrdinalIgnoreCase) >= 0;
                case QueryOperatorEnum.In: return want.Trim('(', ')').Split(',').Any(w => Same(v, text, w.Trim().Trim('\'')));
                case QueryOperatorEnum.Like:
                    return Regex.IsMatch(text, "^" + Regex.Escape(want).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                default: return Same(v, text, want);
            }
        }

        static readonly SqliteConnection Sqlite = new SqliteConnection("Data Source=:memory:");

        /// <summary>A raw SQL condition, run on SQLite with each column that a property holds (Column) as a parameter
        /// holding its value; a column that no property holds is an error.</summary>
        static bool SqlMatches(object row, string sql)
        {
            VendorProxy p = Of(row);
            if (p == null) return true;
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            string[] parts = Regex.Split(Stubs.TSql.Rewrite(sql), "('(?:[^']|'')*')");
            for (int i = 0; i < parts.Length; i += 2)
                parts[i] = Regex.Replace(parts[i], @"\b[A-Za-z_]\w*\b(?!\s*\()", m =>
                {
                    string prop = p.Column(m.Value);
                    if (prop == null) return m.Value;
                    object v = Value(row, prop);
                    values["@" + prop] = SqlValue(v);
                    return "@" + prop + " COLLATE NOCASE";
                });
            lock (Sqlite)
                try
                {
                    if (Sqlite.State != System.Data.ConnectionState.Open) Sqlite.Open();
                    using (SqliteCommand command = new SqliteCommand("SELECT CASE WHEN (" + string.Concat(parts) + ") THEN 1 ELSE 0 END", Sqlite))
                    {
                        foreach (KeyValuePair<string, object> v in values) command.Parameters.AddWithValue(v.Key, v.Value);
                        return Convert.ToInt64(command.ExecuteScalar()) == 1;
                    }
                }
                catch (SqliteException e) when (e.Message.Contains("no such column")) { throw new ArgumentException("Invalid column name in '" + sql + "'.", e); }
        }

        /// <summary>A property's value as the vendor database holds it: flags 'Y'/'N', dates as text (none: NULL), money as a number.</summary>
        internal static object SqlValue(object v)
        {
            return v == null || (v is DateTime && (DateTime)v == DateTime.MinValue) ? DBNull.Value
                : v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                : v is bool ? ((bool)v ? "Y" : "N") : v is decimal ? (object)Convert.ToDouble(v) : v;
        }

        static bool Same(object v, string text, string want)
        {
            if (v is bool) return (bool)v == Flag(want);
            DateTime d;
            if (v is DateTime && DateTime.TryParse(want, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return (DateTime)v == d;
            decimal n;
            if ((v is int || v is long || v is decimal || v is short || v is double) && decimal.TryParse(want, NumberStyles.Any, CultureInfo.InvariantCulture, out n)) return Convert.ToDecimal(v) == n;
            return string.Equals(text, want, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>One filter condition: a property, operator and value, or a raw SQL FilterItem's text (Sql).</summary>
    public class Condition
    {
        public string Property, Sql;
        public QueryOperatorEnum Operator;
        public string Value;

        public Condition(string property, QueryOperatorEnum op, string value)
        {
            Property = property?.Trim();
            Operator = op;
            Value = value;
        }
    }

    public class Filters : IFilter
    {
        public readonly List<Condition> Conditions = new List<Condition>();

        public void Add(string propertyName, string value) { Conditions.Add(new Condition(propertyName, QueryOperatorEnum.Equals, value)); }

        public void Add(string propertyName, QueryOperatorEnum queryOperator, string value) { Conditions.Add(new Condition(propertyName, queryOperator, value)); }

        public void Add(IFilterItem item) { Conditions.Add(new Condition(null, QueryOperatorEnum.Equals, null) { Sql = item.Value ?? "" }); }

        public void Clear() { Conditions.Clear(); }
    }

    public class SortProperties : ISortProperties
    {
        public readonly List<TIMSS.ISortPropertyInfo> List = new List<TIMSS.ISortPropertyInfo>();

        public void Add(string propertyName) { Add(propertyName, SortDirection.Ascending); }

        public void Add(string propertyName, SortDirection direction) { List.Add(new TIMSS.SortPropertyInfo { PropertyName = propertyName, SortDirection = direction }); }

        public void Clear() { List.Clear(); }
    }

    public class Issues : IIssuesCollection
    {
        readonly List<IIssue> list = new List<IIssue>();

        public int Count { get { return list.Count; } }

        public IIssue this[int index] { get { return list[index]; } }

        public void Add(IIssue issue) { list.Add(issue); }

        public IEnumerator<IIssue> GetEnumerator() { return list.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
    }

    public class Issue : IIssue, IIssueResponses
    {
        readonly List<IIssueResponse> responses;

        public Issue(string key, string message, IssueSeverityEnum severity, params string[] responses)
        {
            Key = key;
            Message = FriendlyMessage = Caption = message;
            Severity = severity;
            this.responses = responses.Select(r => (IIssueResponse)new IssueResponse(r)).ToList();
        }

        public string Key { get; set; }
        public string Message { get; set; }
        public string FriendlyMessage { get; set; }
        public string Caption { get; set; }
        public bool Responded { get { return SelectedResponse != null; } }
        public bool ResponseRequired { get { return responses.Count > 0; } }
        public IssueSeverityEnum Severity { get; set; }
        public IIssueResponses Responses { get { return this; } }
        public int Count { get { return responses.Count; } }
        public IIssueResponse this[int index] { get { return responses[index]; } }
        public IIssueResponse SelectedResponse { get; set; }
        public IEnumerator GetEnumerator() { return responses.GetEnumerator(); }
    }

    /// <summary>A code-valued property: bound to an object's "...String" property, or a free code value.</summary>
    public class CodeValue : ICode, ICodeList, ICodeListItem
    {
        readonly VendorProxy owner;
        readonly string property;
        internal string Value;

        public CodeValue(VendorProxy owner, string property)
        {
            this.owner = owner;
            this.property = property;
        }

        public string Code { get { return owner == null ? Value : VendorProxy.Text(owner.GetValue(property + "String")); } }

        /// <summary>A code reads as its text, as callers that call ToString() on it expect.</summary>
        public override string ToString() { return Code; }

        /// <summary>The description of the code in its list (Codes).</summary>
        public string Description
        {
            get
            {
                CodeValue c = Codes().FirstOrDefault(x => string.Equals(x.Value, Code, StringComparison.OrdinalIgnoreCase));
                return c == null ? null : c.description;
            }
        }

        string description;

        public ICodeList List { get { return this; } }

        public void ResetCodeValue()
        {
            if (owner != null) owner.Bag.Remove(property + "String"); else Value = null;
        }

        public ICodeListItem this[string code]
        {
            get
            {
                if (string.IsNullOrEmpty(code)) return new CodeValue(null, property) { Value = "" };   // the list's blank entry: no code
                return Codes().FirstOrDefault(x => string.Equals(x.Value, code, StringComparison.OrdinalIgnoreCase)) ?? throw new KeyNotFoundException("'" + code + "' is not a code of " + property + ".");
            }
        }

        public bool Contains(string code) { return Codes().Any(x => string.Equals(x.Value, code, StringComparison.OrdinalIgnoreCase)); }

        public ICode ToCodeObject() { return this; }

        public IEnumerator<ICodeListItem> GetEnumerator() { return Codes().Cast<ICodeListItem>().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>The stored codes of this property's list: the countries, currencies, rate structures, rate codes or
        /// relationship codes for those properties (RelationshipCode, ReciprocalCode), the demographic code's subcodes for a DemographicSubcode, else the
        /// "ApplicationCodes" rows of the property's type (PropertyNameCode: PROPERTY_NAME).</summary>
        List<CodeValue> Codes()
        {
            string demographic = owner == null ? "" : VendorProxy.Text(owner.GetValue("DemographicCodeString"));
            switch (Regex.Replace(property ?? "", "^Sub(?=Rate)", ""))
            {
                case "": return new List<CodeValue>();
                case "CountryCode": return Stored("ApplicationCountries", r => true, "CountryCode", "CountryDescription");
                case "CurrencyCode": return Stored("ApplicationCurrencies", r => true, "CurrencyCode", "Description");
                case "RateStructure": return Stored("RateStructures", r => true, "RateStructure", "Description");
                case "RateCode": return Stored("ProductRateCodes", r => true, "RateCodeString", "Description");
                case "RelationshipCode":
                case "ReciprocalCode": return Stored("CustomerRelationshipCodes", r => true, "RelationshipCode", "RelationshipCodeDescription");
                case "DemographicSubcode":
                    return Stored("ApplicationSubcodes", r => Is(r, "Type", "DEMOGRAPHIC") && Is(r, "Code", demographic), "Subcode", "Description");
            }
            string type = Regex.Replace(Regex.Replace(property, "Code$", ""), "(?<=[a-z0-9])(?=[A-Z])", "_").ToUpperInvariant();
            return Stored("ApplicationCodes", r => Is(r, "Type", type), "Code", "Description");
        }

        static bool Is(VendorProxy row, string property, string value)
        {
            return string.Equals(VendorProxy.Text(row.GetValue(property)), value, StringComparison.OrdinalIgnoreCase);
        }

        List<CodeValue> Stored(string collection, Func<VendorProxy, bool> where, string code, string description)
        {
            return VendorStore.Get(collection).Select(VendorProxy.Of).Where(r => r != null && where(r))
                .Select(r => new CodeValue(null, property) { Value = VendorProxy.Text(r.GetValue(code)), description = r.GetValue(description) as string }).ToList();
        }
    }
}
