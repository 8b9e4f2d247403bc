// Stand-in for EF4 ObjectQuery.Include (.NET Framework only) over the in-memory database.
using System.Linq;

namespace System.Data.Objects
{
    public static class ObjectQueryExtensions
    {
        // In memory every navigation is always set (fix-up on load and SaveChanges): there is nothing to include.
        public static IQueryable<T> Include<T>(this IQueryable<T> q, string path)
        {
            return q;
        }
    }
}
