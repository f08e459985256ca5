// Stand-in for Firebase Realtime Database: a working in-memory database, fresh for each device. It
// keeps a tree of strings, numbers, booleans and maps; queries order and filter as Firebase does;
// value listeners fire with the current value and again on every change beneath them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Tasks;
using Android.Runtime;
using Newtonsoft.Json.Linq;
using StandIn;

namespace Firebase
{
    public class FirebaseException : Java.Lang.Exception
    {
        public FirebaseException(string message) : base(message) { }
    }

    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp Instance { get; } = new FirebaseApp();
    }
}

namespace Firebase.Database
{
    public interface IValueEventListener : IJavaObject
    {
        void OnCancelled(DatabaseError error);
        void OnDataChange(DataSnapshot snapshot);
    }

    public class DatabaseError : Java.Lang.Object
    {
        public DatabaseError(string message) { Message = message; }
        public string Message { get; }
        /// <summary>
        /// Code is the same for every error here, whatever the message; in Firebase each
        /// DatabaseError carries the code of its own failure.
        /// </summary>
        public int Code => -3;
    }

    public class DatabaseException : Java.Lang.RuntimeException
    {
        public DatabaseException(string message) : base(message) { }
    }

    public class FirebaseDatabase : Java.Lang.Object
    {
        public static FirebaseDatabase Instance => new FirebaseDatabase();
        public static FirebaseDatabase GetInstance(Firebase.FirebaseApp app) => Instance;
        /// <summary>
        /// The url is ignored and every instance reads the one tree kept for the device, whereas
        /// Firebase's GetInstance(url) connects to the database at that url.
        /// </summary>
        public static FirebaseDatabase GetInstance(string url) => Instance;
        /// <summary>
        /// No path check here: Firebase throws DatabaseException for a path holding '.', '#', '$',
        /// '[' or ']', while this stub accepts such a path.
        /// </summary>
        public DatabaseReference GetReference(string path) => new DatabaseReference(DatabaseServer.Split(path));
        public DatabaseReference Reference => new DatabaseReference(Array.Empty<string>());
    }

    /// <summary>What Children gives: iterated with ToEnumerable, as the binding's IIterable is.</summary>
    public class SnapshotIterable : Java.Lang.Object, Java.Lang.IIterable
    {
        private readonly List<DataSnapshot> items;
        internal SnapshotIterable(List<DataSnapshot> items) { this.items = items; }
        public IEnumerable<DataSnapshot> ToEnumerable() => items;
        public IEnumerable<T> ToEnumerable<T>() where T : class => items.Cast<T>();
    }

    public class DataSnapshot : Java.Lang.Object
    {
        private readonly string[] path;
        private readonly object value;

        internal DataSnapshot(string[] path, object value)
        {
            this.path = path;
            this.value = value;
        }

        public string Key => path.Length == 0 ? null : path[^1];
        public DatabaseReference Ref => new DatabaseReference(path);
        /// <summary>
        /// Maps always come back as a HashMap here; Firebase gives a List instead when a node's
        /// keys are mostly consecutive integers from 0.
        /// </summary>
        public Java.Lang.Object Value => DatabaseServer.ToJava(value);
        public bool Exists() => value != null;
        public bool HasChildren => value is DataNode node && node.Count > 0;
        public long ChildrenCount => value is DataNode node ? node.Count : 0;
        public bool HasChild(string childPath) => Child(childPath).Exists();
        public DataSnapshot Child(string childPath)
        {
            object current = value;
            var parts = DatabaseServer.Split(childPath);
            foreach (var part in parts)
                current = current is DataNode node && node.TryGetValue(part, out var next) ? next : null;
            return new DataSnapshot(path.Concat(parts).ToArray(), current);
        }
        public SnapshotIterable Children => new SnapshotIterable(
            value is DataNode node ? node.Select(p => new DataSnapshot(path.Append(p.Key).ToArray(), p.Value)).ToList() : new List<DataSnapshot>());
        public override string ToString() => "DataSnapshot { key = " + Key + ", value = " + Value + " }";
    }

    /// <summary>An ordered map of children: query results keep the query's order.</summary>
    public class DataNode : List<KeyValuePair<string, object>>
    {
        public bool TryGetValue(string key, out object value)
        {
            foreach (var pair in this)
                if (pair.Key == key) { value = pair.Value; return true; }
            value = null;
            return false;
        }
        public void Set(string key, object value)
        {
            int index = FindIndex(p => p.Key == key);
            if (value == null) { if (index >= 0) RemoveAt(index); return; }
            if (index >= 0) this[index] = new KeyValuePair<string, object>(key, value);
            else Add(new KeyValuePair<string, object>(key, value));
        }
    }

    public class Query : Java.Lang.Object
    {
        internal readonly string[] Path;
        internal string OrderChild;
        internal bool OrderKey;
        internal (bool Set, object Value) Start, End;
        internal int LimitFirst, LimitLast;

        internal Query(string[] path) { Path = path; }

        private Query With(Action<Query> change)
        {
            var query = new Query(Path)
            {
                OrderChild = OrderChild, OrderKey = OrderKey, Start = Start, End = End, LimitFirst = LimitFirst, LimitLast = LimitLast
            };
            change(query);
            return query;
        }

        /// <summary>
        /// Each call silently replaces the earlier setting, whereas Firebase throws when a query is
        /// ordered twice or given StartAt, EndAt or EqualTo more than once.
        /// </summary>
        public Query OrderByChild(string child) => With(q => q.OrderChild = child);
        public Query OrderByKey() => With(q => q.OrderKey = true);
        public Query StartAt(string value) => With(q => q.Start = (true, value));
        public Query StartAt(double value) => With(q => q.Start = (true, value));
        public Query EndAt(string value) => With(q => q.End = (true, value));
        public Query EndAt(double value) => With(q => q.End = (true, value));
        public Query EqualTo(string value) => With(q => { q.Start = (true, value); q.End = (true, value); });
        public Query EqualTo(double value) => With(q => { q.Start = (true, value); q.End = (true, value); });
        public Query EqualTo(bool value) => With(q => { q.Start = (true, value); q.End = (true, value); });
        /// <summary>
        /// A limit of zero or less counts as no limit, and LimitToFirst and LimitToLast can both
        /// apply to one query; Firebase throws for a limit that is not positive and for a second
        /// limit on the same query.
        /// </summary>
        public Query LimitToFirst(int limit) => With(q => q.LimitFirst = limit);
        public Query LimitToLast(int limit) => With(q => q.LimitLast = limit);

        public DatabaseReference Reference => new DatabaseReference(Path);

        public IValueEventListener AddValueEventListener(IValueEventListener listener)
        {
            Device.Current.Service<DatabaseServer>().Listen(this, listener, once: false);
            return listener;
        }

        public void AddListenerForSingleValueEvent(IValueEventListener listener) =>
            Device.Current.Service<DatabaseServer>().Listen(this, listener, once: true);

        public void RemoveEventListener(IValueEventListener listener) =>
            Device.Current.Service<DatabaseServer>().Unlisten(listener, Path);
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(string[] path) : base(path) { }

        public string Key => Path.Length == 0 ? null : Path[^1];
        public DatabaseReference Parent => Path.Length == 0 ? null : new DatabaseReference(Path.Take(Path.Length - 1).ToArray());
        public DatabaseReference Root => new DatabaseReference(Array.Empty<string>());
        public DatabaseReference Child(string path) => new DatabaseReference(Path.Concat(DatabaseServer.Split(path)).ToArray());
        public DatabaseReference Push() => Child(Device.Current.Service<DatabaseServer>().PushKey());

        public Task SetValue(Java.Lang.Object value)
        {
            // The returned task is already complete, whereas Firebase's completes only once the
            // server has accepted the write.
            Device.Current.Service<DatabaseServer>().Set(Path, value?.ToNative());
            return Task.FromResult(null);
        }

        public Task RemoveValue() => SetValue(null);

        public void RunTransaction(Transaction.IHandler handler) =>
            Device.Current.Service<DatabaseServer>().RunTransaction(Path, handler);

        public Task UpdateChildren(IDictionary<string, Java.Lang.Object> values)
        {
            var server = Device.Current.Service<DatabaseServer>();
            // Paths are written one after another with no check; Firebase rejects an update in
            // which one path lies inside another.
            server.Update(values.Select(p => (Path.Concat(DatabaseServer.Split(p.Key)).ToArray(), p.Value?.ToNative())));
            return Task.FromResult(null);
        }

        public override string ToString() => "https://localhost/" + string.Join("/", Path);
    }

    /// <summary>The value a transaction handler reads and changes.</summary>
    public class MutableData : Java.Lang.Object
    {
        internal MutableData(Java.Lang.Object value) { Value = value; }
        public Java.Lang.Object Value { get; set; }
    }

    public class Transaction : Java.Lang.Object
    {
        public interface IHandler : IJavaObject
        {
            Result DoTransaction(MutableData currentData);
            void OnComplete(DatabaseError error, bool committed, DataSnapshot currentData);
        }

        public class Result : Java.Lang.Object
        {
            internal Result(MutableData data) { Data = data; }
            internal readonly MutableData Data;
            public bool IsSuccess => Data != null;
        }

        public static Result Success(MutableData resultData) => new Result(resultData);
        public static Result Abort() => new Result(null);
    }

    /// <summary>The database itself, kept by the device: the tree, its listeners and the console commands.</summary>
    public class DatabaseServer
    {
        private const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
        private readonly Dictionary<string, object> root = new Dictionary<string, object>();
        private readonly List<Registration> registrations = new List<Registration>();
        private readonly Random random = new Random();
        private long lastPushTime;
        private int[] lastRandom = new int[12];

        private class Registration
        {
            public Query Query;
            public IValueEventListener Listener;
            public string LastJson;
        }

        public static string[] Split(string path) => (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);

        /// <summary>Time-ordered keys, made as Firebase makes push ids: 8 characters of time, 12 of randomness.</summary>
        public string PushKey()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            bool sameTime = now <= lastPushTime;
            if (sameTime) now = lastPushTime;
            lastPushTime = now;
            var key = new char[20];
            long time = now;
            for (int i = 7; i >= 0; i--) { key[i] = PushChars[(int)(time % 64)]; time /= 64; }
            if (!sameTime) { for (int i = 0; i < 12; i++) lastRandom[i] = random.Next(64); }
            else
            {
                int i = 11;
                for (; i >= 0 && lastRandom[i] == 63; i--) lastRandom[i] = 0;
                if (i >= 0) lastRandom[i]++;
            }
            for (int i = 0; i < 12; i++) key[8 + i] = PushChars[lastRandom[i]];
            return new string(key);
        }

        public object Get(string[] path)
        {
            object current = root;
            foreach (var part in path)
                current = current is Dictionary<string, object> map && map.TryGetValue(part, out var next) ? next : null;
            return current;
        }

        public void Set(string[] path, object value)
        {
            Write(path, value);
            Notify();
        }

        public void Update(IEnumerable<(string[] Path, object Value)> values)
        {
            foreach (var (path, value) in values) Write(path, value);
            Notify();
        }

        private void Write(string[] path, object value)
        {
            value = Normalize(value);
            if (path.Length == 0)
            {
                root.Clear();
                if (value is Dictionary<string, object> all) foreach (var pair in all) root[pair.Key] = pair.Value;
                return;
            }
            var parents = new List<Dictionary<string, object>> { root };
            var map = root;
            for (int i = 0; i < path.Length - 1; i++)
            {
                if (!(map.TryGetValue(path[i], out var next) && next is Dictionary<string, object> child))
                {
                    if (value == null) return;
                    child = new Dictionary<string, object>();
                    map[path[i]] = child;
                }
                map = child;
                parents.Add(map);
            }
            if (value == null) map.Remove(path[^1]); else map[path[^1]] = value;
            for (int i = parents.Count - 1; i > 0; i--)
                if (parents[i].Count == 0) parents[i - 1].Remove(path[i - 1]);
        }

        /// <summary>Stores values as Firebase does: whole doubles as longs, empty maps as nothing.</summary>
        private static object Normalize(object value)
        {
            switch (value)
            {
                case null: return null;
                case int i: return (long)i;
                case float f: return Normalize((double)f);
                case double d: return d == Math.Floor(d) && Math.Abs(d) < 1e15 ? (object)(long)d : d;
                case decimal m: return Normalize((double)m);
                case Dictionary<string, object> map:
                    var copy = new Dictionary<string, object>();
                    foreach (var pair in map)
                    {
                        var child = Normalize(pair.Value);
                        if (child != null) copy[pair.Key] = child;
                    }
                    return copy.Count == 0 ? null : copy;
                default: return value;
            }
        }

        public void Listen(Query query, IValueEventListener listener, bool once)
        {
            if (once)
            {
                var snapshot = Snapshot(query);
                Device.Current.Post(() => listener.OnDataChange(snapshot));
                return;
            }
            var registration = new Registration { Query = query, Listener = listener };
            registrations.Add(registration);
            Fire(registration);
        }

        /// <summary>Runs later, as Firebase does, and atomically: the handler sees the value at that moment.</summary>
        public void RunTransaction(string[] path, Transaction.IHandler handler) => Device.Current.Post(() =>
        {
            // The handler runs once, on the stored value; Firebase may call DoTransaction several
            // times, first on a locally cached value that can be null and again after each
            // conflict.
            var result = handler.DoTransaction(new MutableData(ToJava(Copy(Get(path)))));
            if (result.IsSuccess) Set(path, result.Data.Value?.ToNative());
            handler.OnComplete(null, result.IsSuccess, new DataSnapshot(path, Copy(Get(path))));
        });

        public void Unlisten(IValueEventListener listener, string[] path) =>
            registrations.RemoveAll(r => r.Listener == listener && r.Query.Path.SequenceEqual(path));

        private void Notify()
        {
            foreach (var registration in registrations.ToArray()) Fire(registration);
        }

        private void Fire(Registration registration)
        {
            var snapshot = Snapshot(registration.Query);
            var json = ToJson(Get(registration.Query.Path) == null ? null : Query(registration.Query))?.ToString();
            if (registration.LastJson != null && (json ?? "null") == registration.LastJson) return;
            registration.LastJson = json ?? "null";
            Device.Current.Post(() =>
            {
                if (registrations.Contains(registration)) registration.Listener.OnDataChange(snapshot);
            });
        }

        private DataSnapshot Snapshot(Query query) => new DataSnapshot(query.Path, Query(query));

        /// <summary>The query's result in Firebase's order, filters and limits applied.</summary>
        private object Query(Query query)
        {
            var value = Get(query.Path);
            if (!(value is Dictionary<string, object> map)) return Copy(value);
            var items = map.Select(p => (Key: p.Key, Value: p.Value, Sort: SortValue(query, p.Key, p.Value))).ToList();
            items.Sort((a, b) =>
            {
                int c = CompareValues(a.Sort, b.Sort);
                return c != 0 ? c : CompareKeys(a.Key, b.Key);
            });
            if (query.Start.Set) items = items.Where(i => CompareValues(i.Sort, query.Start.Value) >= 0).ToList();
            if (query.End.Set) items = items.Where(i => CompareValues(i.Sort, query.End.Value) <= 0).ToList();
            if (query.LimitFirst > 0) items = items.Take(query.LimitFirst).ToList();
            if (query.LimitLast > 0) items = items.Skip(Math.Max(0, items.Count - query.LimitLast)).ToList();
            var node = new DataNode();
            foreach (var item in items) node.Add(new KeyValuePair<string, object>(item.Key, Copy(item.Value)));
            return node.Count == 0 ? null : node;
        }

        private static object Copy(object value)
        {
            if (!(value is Dictionary<string, object> map)) return value;
            var node = new DataNode();
            foreach (var pair in map.OrderBy(p => p.Key, Comparer<string>.Create(CompareKeys)))
                node.Add(new KeyValuePair<string, object>(pair.Key, Copy(pair.Value)));
            return node;
        }

        private static object SortValue(Query query, string key, object value)
        {
            if (query.OrderKey) return key;
            if (query.OrderChild == null) return null;
            object current = value;
            foreach (var part in Split(query.OrderChild))
                current = current is Dictionary<string, object> map && map.TryGetValue(part, out var next) ? next : null;
            return current;
        }

        /// <summary>Firebase's order: nothing, false, true, numbers, strings, then maps.</summary>
        private static int Rank(object value) => value switch
        {
            null => 0,
            bool b => b ? 2 : 1,
            long _ or double _ or int _ => 3,
            string _ => 4,
            _ => 5
        };

        internal static int CompareValues(object a, object b)
        {
            int rank = Rank(a).CompareTo(Rank(b));
            if (rank != 0) return rank;
            switch (a)
            {
                case long _:
                case double _:
                case int _:
                    return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
                case string s: return string.CompareOrdinal(s, (string)b);
                default: return 0;
            }
        }

        internal static int CompareKeys(string a, string b)
        {
            bool aInt = int.TryParse(a, out int x), bInt = int.TryParse(b, out int y);
            if (aInt && bInt) return x.CompareTo(y);
            if (aInt) return -1;
            if (bInt) return 1;
            return string.CompareOrdinal(a, b);
        }

        public static Java.Lang.Object ToJava(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return new Java.Lang.String(s);
                case long l: return new Java.Lang.Long(l);
                case double d: return new Java.Lang.Double(d);
                case bool b: return new Java.Lang.Boolean(b);
                case DataNode node:
                    var map = new Java.Util.HashMap();
                    foreach (var pair in node) map.Put(pair.Key, ToJava(pair.Value));
                    return map;
                default: return new Java.Lang.String(value.ToString());
            }
        }

        private static JToken ToJson(object value)
        {
            switch (value)
            {
                case null: return null;
                case DataNode node:
                    var result = new JObject();
                    foreach (var pair in node) result[pair.Key] = ToJson(pair.Value);
                    return result;
                case Dictionary<string, object> map:
                    return ToJson(Copy(map));
                default: return new JValue(value);
            }
        }

        private static object FromJson(JToken token)
        {
            switch (token)
            {
                case null: return null;
                case JObject obj:
                    var map = new Dictionary<string, object>();
                    foreach (var property in obj.Properties()) map[property.Name] = FromJson(property.Value);
                    return map;
                case JArray array:
                    var list = new Dictionary<string, object>();
                    for (int i = 0; i < array.Count; i++) list[i.ToString()] = FromJson(array[i]);
                    return list;
                case JValue v when v.Type == JTokenType.Null: return null;
                case JValue v when v.Type == JTokenType.Integer: return Convert.ToInt64(v.Value);
                case JValue v when v.Type == JTokenType.Float: return Convert.ToDouble(v.Value);
                case JValue v when v.Type == JTokenType.Boolean: return (bool)v.Value;
                case JValue v: return v.Value?.ToString();
                default: return token.ToString();
            }
        }

        /// <summary>The Firebase console: <c>get &lt;path&gt;</c> and <c>set &lt;path&gt; &lt;json&gt;</c>.</summary>
        public static string Command(string text)
        {
            var server = Device.Current.Service<DatabaseServer>();
            var parts = text.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var path = Split(parts.Length > 1 ? parts[1] : "");
            switch (parts[0])
            {
                case "get":
                    return ToJson(Copy(server.Get(path)))?.ToString(Newtonsoft.Json.Formatting.Indented) ?? "null";
                case "set":
                    server.Set(path, FromJson(JToken.Parse(parts.Length > 2 ? parts[2] : "null")));
                    return null;
                default:
                    throw new StandIn.CommandException("db get <path> or db set <path> <json>");
            }
        }

        /// <summary>The value at a path as JSON, for tests.</summary>
        public string Json(string path) => ToJson(Copy(Get(Split(path))))?.ToString(Newtonsoft.Json.Formatting.None);
    }
}
