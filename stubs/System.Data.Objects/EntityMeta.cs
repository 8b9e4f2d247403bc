// Stand-in for the EF4 model (.NET Framework only): keys, foreign keys, navigations and collections read by reflection from DataAnnotations and names.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;

namespace System.Data.Objects
{
    /// <summary>
    /// Builds and caches per-type entity metadata by reflection: the [Key] property, references to
    /// other keyed types (foreign key from [ForeignKey] or a long "ID"+name property), collections
    /// of keyed items (back reference from [InverseProperty] or one matching property), and all
    /// instance fields up the base chain. A type with no key yields null, which is cached too.
    /// </summary>
    internal class EntityMeta
    {
        private static readonly ConcurrentDictionary<Type, EntityMeta> cache = new ConcurrentDictionary<Type, EntityMeta>();
        public Type Root;
        public PropertyInfo Key;
        public List<Ref> Refs = new List<Ref>();
        public List<Lst> Lists = new List<Lst>();
        public FieldInfo[] Fields;
        public PropertyInfo[] Props;
        public class Ref
        {
            public PropertyInfo Nav;
            public PropertyInfo Fk;
            public bool Nullable => Fk == null || Fk.PropertyType == typeof(long?);
        }
        public class Lst
        {
            public PropertyInfo Prop;
            public Type Item;
            public PropertyInfo Back;
        }
        public static EntityMeta Get(Type t)
        {
            return cache.GetOrAdd(t, Build);
        }
        private static PropertyInfo KeyOf(Type t)
        {
            return t.GetProperties().FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute)));
        }
        private static bool Mapped(PropertyInfo p)
        {
            return p.CanWrite && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(NotMappedAttribute));
        }
        private static EntityMeta Build(Type t)
        {
            var key = KeyOf(t);
            if (key == null)
                return null;
            var m = new EntityMeta { Key = key, Root = key.DeclaringType };
            var props = t.GetProperties().Where(Mapped).ToList();
            foreach (var p in props.Where(p => KeyOf(p.PropertyType) != null))
            {
                var fk = props.FirstOrDefault(f => f.GetCustomAttribute<ForeignKeyAttribute>()?.Name == p.Name)
                    ?? props.FirstOrDefault(f => f.Name == "ID" + p.Name && f != key && (f.PropertyType == typeof(long) || f.PropertyType == typeof(long?)));
                m.Refs.Add(new Ref { Nav = p, Fk = fk });
            }
            foreach (var p in props.Where(p => p.PropertyType.IsGenericType && typeof(IEnumerable).IsAssignableFrom(p.PropertyType)))
            {
                var item = p.PropertyType.GetGenericArguments()[0];
                if (KeyOf(item) == null)
                    continue;
                var inverse = p.GetCustomAttribute<InversePropertyAttribute>()?.Property;
                var backs = item.GetProperties().Where(b => Mapped(b) && (inverse != null ? b.Name == inverse
                    : b.PropertyType.IsAssignableFrom(t) && KeyOf(b.PropertyType) != null)).ToList();
                m.Lists.Add(new Lst { Prop = p, Item = item, Back = backs.Count == 1 ? backs[0] : null });
            }
            var fields = new List<FieldInfo>();
            for (var b = t; b != null; b = b.BaseType)
                fields.AddRange(b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            m.Fields = fields.ToArray();
            m.Props = props.ToArray();
            return m;
        }
    }
}
