// Stand-in for EF4 ObjectSet<T> (.NET Framework only): LINQ to Objects over the in-memory store, read anew on each enumeration.
using System.Linq;

namespace System.Data.Objects
{
    public class ObjectSet<T> : EnumerableQuery<T> where T : class
    {
        internal ObjectSet(Database db) : base(db.Items<T>())
        {
        }
    }
}
