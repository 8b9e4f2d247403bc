/*
 * Base for the entities. It finds each type's [Key] property by reflection and exposes it as ID,
 * and new instances start in the Added state. CloneGraph deep-copies a graph by walking writable
 * list properties. If a child entity has exactly one back-reference able to hold the owner, the
 * child is cloned recursively and that reference and its foreign key are pointed at the copy.
 * IDsHelper wraps this as Clone and reuses KeyOf and ForeignKeyOf.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MileLio.Commons.Utils;

namespace MileLio.Entities
{
    public abstract class EntityBase : IObjectWithChangeTracker
    {
        /// <summary>
        /// Per-type cache of the key property, filled lazily by KeyOf and shared across threads.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, PropertyInfo> keys = new ConcurrentDictionary<Type, PropertyInfo>();
        public ObjectChangeTracker ChangeTracker { get; private set; } = new ObjectChangeTracker { State = EntityState.Added };
        /// <summary>
        /// The value is unboxed as long, so a key of any other type throws InvalidCastException
        /// here.
        /// </summary>
        public long ID => (long)KeyOf(GetType()).GetValue(this);
        /// <summary>
        /// Returns the first public [Key] property, inherited ones included, so Factura resolves to
        /// IDDocumento. A type without one throws InvalidOperationException.
        /// </summary>
        internal static PropertyInfo KeyOf(Type t)
        {
            return keys.GetOrAdd(t, x => x.GetProperties().First(p => p.IsDefined(typeof(KeyAttribute))));
        }
        /// <summary>
        /// Prefers the property whose [ForeignKey] names the navigation, then falls back to "ID" +
        /// navigation name. Returns null when neither exists.
        /// </summary>
        internal static PropertyInfo ForeignKeyOf(Type t, string nav)
        {
            return t.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.Name == nav) ?? t.GetProperty("ID" + nav);
        }
        /// <summary>
        /// List&lt;T&gt; properties qualify. A Dictionary such as PropertiesForRules does not, so
        /// after MemberwiseClone it stays shared with the original.
        /// </summary>
        internal static bool IsList(PropertyInfo p)
        {
            return p.CanWrite && p.PropertyType.IsGenericType && typeof(IList).IsAssignableFrom(p.PropertyType);
        }
        public void StartTracking()
        {
            ChangeTracker.ChangeTrackingEnabled = true;
        }
        public void AcceptChanges()
        {
            ChangeTracker.State = EntityState.Unchanged;
        }
        internal EntityBase CloneGraph(bool keepKeys)
        {
            var copy = (EntityBase)MemberwiseClone();
            // Without keepKeys, the copy is marked Added and its key is zeroed, so the child
            // foreign keys set below also become 0.
            copy.ChangeTracker = new ObjectChangeTracker { State = keepKeys ? ChangeTracker.State : EntityState.Added };
            if (!keepKeys)
                KeyOf(GetType()).SetValue(copy, 0L);
            foreach (var p in GetType().GetProperties().Where(IsList))
            {
                var items = (IList)p.GetValue(this);
                if (items == null)
                    continue;
                var list = (IList)Activator.CreateInstance(p.PropertyType);
                var back = OwnerNav(p);
                foreach (var item in items)
                {
                    // Items whose list is NotMapped, or that are not entities, are Documento
                    // types, or have zero or several candidate back-references, go into the new
                    // list as the same instances.
                    if (back == null)
                    {
                        list.Add(item);
                        continue;
                    }
                    var child = ((EntityBase)item).CloneGraph(keepKeys);
                    back.SetValue(child, copy);
                    ForeignKeyOf(child.GetType(), back.Name)?.SetValue(child, copy.ID);
                    list.Add(child);
                }
                p.SetValue(copy, list);
            }
            return copy;
        }
        private PropertyInfo OwnerNav(PropertyInfo list)
        {
            var item = list.PropertyType.GetGenericArguments()[0];
            if (!typeof(EntityBase).IsAssignableFrom(item) || typeof(Documento).IsAssignableFrom(item) || list.IsDefined(typeof(NotMappedAttribute)))
                return null;
            var navs = item.GetProperties().Where(b => b.CanWrite && b.PropertyType.IsAssignableFrom(GetType()) && typeof(EntityBase).IsAssignableFrom(b.PropertyType)).ToList();
            return navs.Count == 1 ? navs[0] : null;
        }
    }
    public abstract class EntityBase<TSelf> : EntityBase
        where TSelf : EntityBase<TSelf>
    {
        public EntityID<TRef> GetReferenceEntityID<TRef>(Expression<Func<TSelf, TRef>> nav)
            where TRef : EntityBase
        {
            return IDsHelper.GetReferenceEntityID((TSelf)this, nav);
        }
    }
}
