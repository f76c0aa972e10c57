// Stand-in for the Realm package (Realms, Realms.Schema): the objects of the default schema kept in a
// JSON file under the user's local application data, in ShopManager/. Only the members the app calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Realms.Schema
{
    public class RealmSchema
    {
        internal static readonly List<Type> DefaultTypes = new List<Type>();

        public static void AddDefaultTypes(IEnumerable<Type> types)
        {
            DefaultTypes.AddRange(types.Where(t => !DefaultTypes.Contains(t)));
        }
    }
}

namespace Realms
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoredAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }

    public class RealmConfiguration
    {
        public static RealmConfiguration DefaultConfiguration { get; } = new RealmConfiguration();

        public ulong SchemaVersion { get; set; }

        internal string DatabasePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ShopManager", "default.realm.json");
    }

    /// <summary>
    /// Managed objects raise PropertyChanged for the properties a commit changed.
    /// </summary>
    public class RealmObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        internal Realm Realm;

        internal void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        internal static PropertyInfo[] StoredProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.DeclaringType != typeof(RealmObject) && p.GetCustomAttribute<IgnoredAttribute>() == null)
                .ToArray();
        }
    }

    public interface IRealmCollection<T> : IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// A live view of the query: it is evaluated anew on each read and announces a reset after
        /// every commit.
        /// </summary>
        public static IRealmCollection<T> AsRealmCollection<T>(this IQueryable<T> query)
        {
            var collection = new RealmResults<T>(query);
            Realm.Instance.Collections.Add(collection.Reset);
            return collection;
        }
    }

    internal class RealmResults<T> : IRealmCollection<T>, IList
    {
        readonly IQueryable<T> _query;

        public RealmResults(IQueryable<T> query)
        {
            _query = query;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        internal void Reset()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
        }

        List<T> Items => _query.ToList();
        public T this[int index] => Items[index];
        public int Count => Items.Count;
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        object IList.this[int index] { get => this[index]; set => throw new NotSupportedException(); }
        bool IList.IsReadOnly => true;
        bool IList.IsFixedSize => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
        bool IList.Contains(object value) => Items.Contains((T)value);
        int IList.IndexOf(object value) => value is T item ? Items.IndexOf(item) : -1;
        void ICollection.CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
        int IList.Add(object value) => throw new NotSupportedException();
        void IList.Clear() => throw new NotSupportedException();
        void IList.Insert(int index, object value) => throw new NotSupportedException();
        void IList.Remove(object value) => throw new NotSupportedException();
        void IList.RemoveAt(int index) => throw new NotSupportedException();
    }

    public class Transaction : IDisposable
    {
        readonly Realm _realm;
        readonly Dictionary<RealmObject, object[]> _before;
        bool _done;

        internal Transaction(Realm realm)
        {
            _realm = realm;
            _before = realm.Objects.ToDictionary(o => o, Realm.Values);
        }

        /// <summary>
        /// Stores every object, then raises PropertyChanged for each changed property and a reset
        /// on the live collections.
        /// </summary>
        public void Commit()
        {
            _done = true;
            _realm.Current = null;
            _realm.Save();
            foreach (var o in _realm.Objects.Where(_before.ContainsKey).ToList())
            {
                var props = RealmObject.StoredProperties(o.GetType());
                var now = Realm.Values(o);
                for (int i = 0; i < props.Length; i++)
                    if (!Equals(now[i], _before[o][i]))
                        o.RaisePropertyChanged(props[i].Name);
            }
            foreach (var reset in _realm.Collections.ToList())
                reset();
        }

        /// <summary>
        /// Without a commit, every change since BeginWrite is undone: added objects leave, removed
        /// ones come back and every property gets its old value.
        /// </summary>
        public void Dispose()
        {
            if (_done) return;
            _done = true;
            _realm.Current = null;
            foreach (var added in _realm.Objects.Where(o => !_before.ContainsKey(o)))
                added.Realm = null;
            _realm.Objects.Clear();
            foreach (var entry in _before)
            {
                entry.Key.Realm = _realm;
                var props = RealmObject.StoredProperties(entry.Key.GetType());
                for (int i = 0; i < props.Length; i++)
                    props[i].SetValue(entry.Key, entry.Value[i]);
                _realm.Objects.Add(entry.Key);
            }
        }
    }

    public class Realm
    {
        internal static Realm Instance;

        internal readonly List<RealmObject> Objects = new List<RealmObject>();
        internal readonly List<Action> Collections = new List<Action>();
        internal Transaction Current;
        readonly RealmConfiguration _config;

        Realm(RealmConfiguration config)
        {
            _config = config;
            // SchemaVersion is written by Save but never checked on load here, so no migration
            // ever runs, unlike Realm.
            if (!File.Exists(config.DatabasePath)) return;
            var stored = JObject.Parse(File.ReadAllText(config.DatabasePath));
            foreach (var type in Schema.RealmSchema.DefaultTypes)
            {
                foreach (JObject item in stored[type.FullName] ?? new JArray())
                {
                    var o = (RealmObject)Activator.CreateInstance(type);
                    foreach (var p in RealmObject.StoredProperties(type))
                        if (item[p.Name] != null)
                            p.SetValue(o, item[p.Name].ToObject(p.PropertyType));
                    o.Realm = this;
                    Objects.Add(o);
                }
            }
        }

        /// <summary>
        /// After the first call the config argument is ignored and the same instance comes back;
        /// Realm opens the realm the given configuration describes.
        /// </summary>
        public static Realm GetInstance(RealmConfiguration config = null)
        {
            return Instance ?? (Instance = new Realm(config ?? RealmConfiguration.DefaultConfiguration));
        }

        internal static object[] Values(RealmObject o)
        {
            return RealmObject.StoredProperties(o.GetType()).Select(p => p.GetValue(o)).ToArray();
        }

        public IQueryable<T> All<T>() where T : RealmObject
        {
            if (!Schema.RealmSchema.DefaultTypes.Contains(typeof(T)))
                throw new InvalidOperationException($"The class {typeof(T).Name} is not in the schema of this realm.");
            return new RealmQuery<T>(this).AsQueryable();
        }

        public Transaction BeginWrite()
        {
            if (Current != null)
                throw new InvalidOperationException("The realm is already in a write transaction.");
            return Current = new Transaction(this);
        }

        public void Write(Action action)
        {
            using (var transaction = BeginWrite())
            {
                action();
                transaction.Commit();
            }
        }

        /// <summary>
        /// update is ignored here; in Realm it decides whether an object whose primary key already
        /// exists replaces the stored one or makes Add throw.
        /// </summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            if (Current == null)
                throw new InvalidOperationException("Add needs a write transaction.");
            if (obj.Realm == null)
            {
                obj.Realm = this;
                Objects.Add(obj);
            }
            return obj;
        }

        public void Remove(RealmObject obj)
        {
            if (Current == null)
                throw new InvalidOperationException("Remove needs a write transaction.");
            Objects.Remove(obj);
            obj.Realm = null;
        }

        internal void Save()
        {
            var stored = new JObject { ["SchemaVersion"] = _config.SchemaVersion };
            foreach (var type in Schema.RealmSchema.DefaultTypes)
            {
                var items = new JArray();
                foreach (var o in Objects.Where(o => o.GetType() == type))
                {
                    var item = new JObject();
                    foreach (var p in RealmObject.StoredProperties(type))
                        item[p.Name] = p.GetValue(o) == null ? JValue.CreateNull() : JToken.FromObject(p.GetValue(o));
                    items.Add(item);
                }
                stored[type.FullName] = items;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_config.DatabasePath));
            File.WriteAllText(_config.DatabasePath, stored.ToString(Formatting.Indented));
        }
    }

    /// <summary>
    /// Enumerates the realm's current objects of one type each time it is read, so queries built on
    /// it stay live.
    /// </summary>
    internal class RealmQuery<T> : IEnumerable<T> where T : RealmObject
    {
        readonly Realm _realm;

        public RealmQuery(Realm realm)
        {
            _realm = realm;
        }

        public IEnumerator<T> GetEnumerator() => _realm.Objects.OfType<T>().ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
