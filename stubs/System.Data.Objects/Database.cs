// Stand-in for the SQL Server database behind EF4 (.NET Framework only): one in-memory store per connection string, shared by every context on it.
using System.Collections;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Reflection;

namespace System.Data.Objects
{
    internal class Database
    {
        /// <summary>
        /// Data lives only in memory, one store per exact connection-string text, so two strings
        /// naming the same SQL Server database get separate data here, and all of it is lost when
        /// the process ends.
        /// </summary>
        private static readonly Dictionary<string, Database> all = new Dictionary<string, Database>();
        private static readonly IEqualityComparer<object> same = ReferenceEqualityComparer.Instance;
        private Dictionary<Type, Dictionary<long, object>> stores = new Dictionary<Type, Dictionary<long, object>>();
        private Dictionary<Type, long> counters = new Dictionary<Type, long>();
        private Dictionary<object, Snap> snaps = new Dictionary<object, Snap>(same);
        private int open;
        private Action saved;
        private class Snap
        {
            public object[] Navs;
            public object[] Fks;
            public object[][] Lists;
        }
        internal static Database Get(string connectionString)
        {
            lock (all)
            {
                if (!all.TryGetValue(connectionString, out var db))
                    all[connectionString] = db = new Database();
                return db;
            }
        }
        internal static void SetState(object e, EntityState state)
        {
            if (e is IObjectWithChangeTracker t && t.ChangeTracker != null)
                t.ChangeTracker.State = state;
        }
        private static EntityMeta Meta(object e)
        {
            return EntityMeta.Get(e.GetType());
        }
        private static long KeyOf(object e)
        {
            return (long)Meta(e).Key.GetValue(e);
        }
        private static List<object> Items(object e, EntityMeta.Lst l)
        {
            return (l.Prop.GetValue(e) as IEnumerable)?.Cast<object>().Where(x => x != null).ToList() ?? new List<object>();
        }
        private Dictionary<long, object> Store(Type root)
        {
            if (!stores.TryGetValue(root, out var s))
                stores[root] = s = new Dictionary<long, object>();
            return s;
        }
        private List<object> AllRows()
        {
            return stores.Values.SelectMany(s => s.Values).ToList();
        }
        /// <summary>
        /// Hands every caller the stored objects themselves, so all contexts share one instance per
        /// row, unlike EF4, where each ObjectContext materializes its own copies.
        /// </summary>
        internal IEnumerable<T> Items<T>()
        {
            object[] rows;
            lock (this)
                rows = Store(EntityMeta.Get(typeof(T)).Root).Values.ToArray();
            foreach (var e in rows)
                if (e is T t)
                    yield return t;
        }
        internal object Find(Type type, object key)
        {
            lock (this)
                return key is long k && Store(EntityMeta.Get(type).Root).TryGetValue(k, out var e) && type.IsInstanceOfType(e) ? e : null;
        }
        internal bool Contains(object e)
        {
            return Find(e.GetType(), KeyOf(e)) == e;
        }
        private void Put(object e)
        {
            var m = Meta(e);
            var store = Store(m.Root);
            long k = (long)m.Key.GetValue(e);
            counters.TryGetValue(m.Root, out long last);
            if (k <= 0 || store.ContainsKey(k))
                m.Key.SetValue(e, k = last + 1);
            store[k] = e;
            counters[m.Root] = Math.Max(last, k);
        }
        internal void Load(List<object> rows)
        {
            lock (this)
            {
                stores.Clear();
                counters.Clear();
                snaps.Clear();
                open = 0;
                rows.ForEach(Put);
                // association lists (no navigation back) come as rows holding only their key: point them at the stored rows
                foreach (var e in rows)
                    foreach (var l in Meta(e).Lists.Where(x => x.Back == null))
                        if (l.Prop.GetValue(e) is IList list)
                            for (int i = 0; i < list.Count; i++)
                                list[i] = Find(list[i].GetType(), KeyOf(list[i])) ?? list[i];
                FixUp(AllRows());
                Accept(AllRows());
            }
        }
        internal int Save(List<object> added, HashSet<object> deleted)
        {
            lock (this)
            {
                var known = new HashSet<object>(AllRows(), same);
                var seen = new HashSet<object>(same);
                var news = new List<object>();
                var queue = new Queue<object>(known.Concat(added));
                while (queue.Count > 0)
                {
                    var e = queue.Dequeue();
                    if (e == null || deleted.Contains(e) || !seen.Add(e))
                        continue;
                    var m = Meta(e);
                    if (!known.Contains(e))
                    {
                        Put(e);
                        news.Add(e);
                    }
                    m.Refs.ForEach(r => queue.Enqueue(r.Nav.GetValue(e)));
                    m.Lists.ForEach(l => Items(e, l).ForEach(queue.Enqueue));
                }
                var rows = AllRows();
                FixUp(rows);
                var dead = Delete(rows, deleted);
                int n = news.Count + dead + rows.Count(e => known.Contains(e) && !deleted.Contains(e)
                    && (added.Contains(e, same) || (e as IObjectWithChangeTracker)?.ChangeTracker?.State == EntityState.Modified));
                Accept(AllRows());
                return n;
            }
        }
        private void Accept(List<object> rows)
        {
            foreach (var e in rows)
            {
                var m = Meta(e);
                snaps[e] = new Snap
                {
                    Navs = m.Refs.Select(r => r.Nav.GetValue(e)).ToArray(),
                    Fks = m.Refs.Select(r => r.Fk?.GetValue(e)).ToArray(),
                    Lists = m.Lists.Select(l => Items(e, l).ToArray()).ToArray()
                };
                SetState(e, EntityState.Unchanged);
            }
        }
        private bool Changed(object e, int i, out bool fkChanged)
        {
            var r = Meta(e).Refs[i];
            object nav = r.Nav.GetValue(e), fk = r.Fk?.GetValue(e);
            if (!snaps.TryGetValue(e, out var s))
            {
                fkChanged = fk != null && (long)fk != 0;
                return nav != null;
            }
            fkChanged = !Equals(fk, s.Fks[i]);
            return nav != s.Navs[i];
        }
        private void FixUp(List<object> rows)
        {
            foreach (var p in rows)
            {
                var m = Meta(p);
                for (int j = 0; j < m.Lists.Count; j++)
                {
                    var l = m.Lists[j];
                    if (l.Back == null)
                        continue;
                    var now = Items(p, l);
                    var old = snaps.TryGetValue(p, out var s) ? s.Lists[j] : new object[0];
                    foreach (var c in now.Except(old, same))
                        if (l.Back.GetValue(c) != p && !Changed(c, BackIndex(c, l), out _))
                            l.Back.SetValue(c, p);
                    foreach (var c in old.Except(now, same))
                    {
                        int i = BackIndex(c, l);
                        if (snaps.ContainsKey(c) && l.Back.GetValue(c) == p && !Changed(c, i, out bool fkChanged) && !fkChanged && Meta(c).Refs[i].Nullable)
                            l.Back.SetValue(c, null);
                    }
                }
            }
            foreach (var e in rows)
            {
                var m = Meta(e);
                for (int i = 0; i < m.Refs.Count; i++)
                {
                    var r = m.Refs[i];
                    object nav = r.Nav.GetValue(e);
                    bool navChanged = Changed(e, i, out bool fkChanged);
                    if (r.Fk == null)
                        continue;
                    if (!navChanged && (fkChanged || nav == null))
                        r.Nav.SetValue(e, Find(r.Nav.PropertyType, r.Fk.GetValue(e)));
                    else if (nav != null)
                        r.Fk.SetValue(e, KeyOf(nav));
                    else if (r.Nullable)
                        r.Fk.SetValue(e, null);
                }
            }
            foreach (var p in rows)
                foreach (var l in Meta(p).Lists.Where(x => x.Back != null))
                    if (l.Prop.GetValue(p) is IList list)
                        for (int i = list.Count - 1; i >= 0; i--)
                            if (list[i] == null || l.Back.GetValue(list[i]) != p)
                                list.RemoveAt(i);
            foreach (var c in rows)
                foreach (var r in Meta(c).Refs)
                {
                    var p = r.Nav.GetValue(c);
                    if (p != null)
                        foreach (var l in Meta(p).Lists.Where(x => x.Back?.Name == r.Nav.Name && x.Item.IsInstanceOfType(c)))
                            if (!Items(p, l).Contains(c, same))
                                ListOf(p, l).Add(c);
                }
        }
        private static int BackIndex(object c, EntityMeta.Lst l)
        {
            return Meta(c).Refs.FindIndex(r => r.Nav.Name == l.Back.Name);
        }
        private static IList ListOf(object p, EntityMeta.Lst l)
        {
            if (l.Prop.GetValue(p) == null)
                l.Prop.SetValue(p, Activator.CreateInstance(typeof(List<>).MakeGenericType(l.Item)));
            return (IList)l.Prop.GetValue(p);
        }
        private int Delete(List<object> rows, HashSet<object> deleted)
        {
            var dead = new HashSet<object>(deleted, same);
            for (bool more = true; more;)
            {
                more = false;
                foreach (var e in rows.Where(x => !dead.Contains(x)))
                    foreach (var r in Meta(e).Refs)
                    {
                        var t = r.Nav.GetValue(e);
                        if (t == null || !dead.Contains(t))
                            continue;
                        if (!r.Nullable && Meta(t).Lists.Any(l => l.Back?.Name == r.Nav.Name && l.Item.IsInstanceOfType(e)))
                        {
                            more = dead.Add(e);
                            break;
                        }
                        r.Nav.SetValue(e, null);
                        if (r.Nullable)
                            r.Fk?.SetValue(e, null);
                    }
            }
            foreach (var e in rows.Where(x => !dead.Contains(x)))
                foreach (var l in Meta(e).Lists)
                    if (l.Prop.GetValue(e) is IList list)
                        for (int i = list.Count - 1; i >= 0; i--)
                            if (dead.Contains(list[i]))
                                list.RemoveAt(i);
            var gone = rows.Where(dead.Contains).ToList();
            foreach (var d in gone)
            {
                Store(Meta(d).Root).Remove(KeyOf(d));
                snaps.Remove(d);
            }
            return gone.Count;
        }
        // what a context changed and did not save never reached the database: it goes back when the last open context closes
        internal void Opened()
        {
            lock (this)
                if (open++ == 0)
                    saved = Checkpoint(false);
        }
        /// <summary>
        /// The checkpoint is taken from every shared row, so once any context saves, another open
        /// context's unsaved edits are kept too, where a real database keeps only what was saved.
        /// </summary>
        internal void Saved()
        {
            lock (this)
                if (open > 0)
                    saved = Checkpoint(false);
        }
        /// <summary>
        /// As rows are shared, edits that one context has not saved are seen by every other open
        /// context until the last one closes and they are rolled back, unlike a real database,
        /// where unsaved changes never leave their context.
        /// </summary>
        internal void Closed()
        {
            lock (this)
                if (open > 0 && --open == 0)
                    saved();
        }
        internal Action Checkpoint(bool all)
        {
            lock (this)
            {
                var keptStores = stores.ToDictionary(kv => kv.Key, kv => new Dictionary<long, object>(kv.Value));
                var keptCounters = new Dictionary<Type, long>(counters);
                var keptSnaps = new Dictionary<object, Snap>(snaps, same);
                var rows = AllRows().Select(e => Keep(e, all)).ToList();
                return () =>
                {
                    lock (this)
                    {
                        stores = keptStores;
                        counters = keptCounters;
                        snaps = keptSnaps;
                        rows.ForEach(r => r());
                    }
                };
            }
        }
        // all: every field, as a transaction keeps it; else the mapped properties only (what the database holds)
        private static Action Keep(object e, bool all)
        {
            var members = all ? Meta(e).Fields.Cast<MemberInfo>().ToArray() : Meta(e).Props;
            var values = members.Select(x => x is FieldInfo f ? f.GetValue(e) : ((PropertyInfo)x).GetValue(e)).ToArray();
            var items = values.Select(v => v is IList l && !(v is Array) ? l.Cast<object>().ToArray() : null).ToArray();
            var tracker = all ? (e as IObjectWithChangeTracker)?.ChangeTracker : null;
            var state = tracker?.State;
            return () =>
            {
                for (int i = 0; i < members.Length; i++)
                {
                    if (members[i] is FieldInfo f)
                        f.SetValue(e, values[i]);
                    else
                        ((PropertyInfo)members[i]).SetValue(e, values[i]);
                    if (items[i] != null)
                    {
                        var list = (IList)values[i];
                        list.Clear();
                        foreach (var x in items[i])
                            list.Add(x);
                    }
                }
                if (tracker != null)
                    tracker.State = state.Value;
            };
        }
    }
}
