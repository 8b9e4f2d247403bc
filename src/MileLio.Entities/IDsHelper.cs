/*
 * Extension methods for reaching entity keys without loading navigations. They clone graphs, read
 * a referenced entity's ID from either its loaded navigation or its foreign-key property, and
 * convert keys to other types.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using MileLio.Commons.Utils;

namespace MileLio.Entities
{
    public static class IDsHelper
    {
        public static T Clone<T>(this T e, bool keepKeys)
            where T : EntityBase
        {
            return (T)e.CloneGraph(keepKeys);
        }
        public static EntityID<TRef> GetReferenceEntityID<T, TRef>(this T e, Expression<Func<T, TRef>> nav)
            where T : EntityBase
            where TRef : EntityBase
        {
            long id = ReferenceID(e, nav);
            return id == 0 ? null : new EntityID<TRef>(id);
        }
        public static EntityID<T> GetEntityID<T>(this T e)
            where T : EntityBase
        {
            return e == null ? null : new EntityID<T>(e.ID);
        }
        public static long ReferenceID<T, TRef>(this T e, Expression<Func<T, TRef>> nav)
            where TRef : EntityBase
        {
            if (e == null)
                return 0;
            // nav must be a plain property access such as x => x.Cliente; any other expression
            // body throws InvalidCastException.
            var prop = (PropertyInfo)((MemberExpression)nav.Body).Member;
            if (prop.GetValue(e) is EntityBase target)
                return target.ID;
            // For example, a Factura with Cliente unloaded and IDCliente 7 resolves IDCliente and
            // returns 7. A null foreign key, or no matching property, returns 0.
            return (long?)EntityBase.ForeignKeyOf(e.GetType(), prop.Name)?.GetValue(e) ?? 0;
        }
        public static long? IdOrNull(this EntityBase e)
        {
            return e?.ID;
        }
        public static T GetPK<T>(this object e)
        {
            if (e == null)
                return default(T);
            object id = e is EntityBase entity ? entity.ID : e;
            // For example, GetPK<int> on an entity with ID 12 returns 12, while a key above
            // int.MaxValue throws OverflowException.
            return (T)Convert.ChangeType(id, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }
    }
}
