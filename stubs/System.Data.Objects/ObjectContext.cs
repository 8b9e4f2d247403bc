// Stand-in for the EF4 ObjectContext over SQL Server (.NET Framework only): works on the in-memory database of its connection string.
using System.Collections.Generic;
using System.Data.Objects.DataClasses;

namespace System.Data.Objects
{
    /// <summary>
    /// Queues added and deleted entities, sets their state at once, and saves both to the in-memory
    /// database together.
    /// </summary>
    public class ObjectContext : IDisposable
    {
        private readonly Database db;
        private bool disposed;
        private readonly List<object> added = new List<object>();
        private readonly HashSet<object> deleted = new HashSet<object>(ReferenceEqualityComparer.Instance);
        public ObjectContext(string connectionString)
        {
            ConnectionString = connectionString;
            db = Database.Get(connectionString);
            db.Opened();
            Connection = new EntityConnection(db);
        }
        public string ConnectionString { get; }
        public EntityConnection Connection { get; }
        public ObjectSet<T> CreateObjectSet<T>() where T : class
        {
            return new ObjectSet<T>(db);
        }
        /// <summary>
        /// The set name is ignored here, unlike in EF4, which adds the entity to that named set.
        /// </summary>
        public void AddObject(string entitySetName, object entity)
        {
            added.Add(entity);
            Database.SetState(entity, db.Contains(entity) ? EntityState.Modified : EntityState.Added);
        }
        public void DeleteObject(object entity)
        {
            deleted.Add(entity);
            Database.SetState(entity, EntityState.Deleted);
        }
        public int SaveChanges()
        {
            int n = db.Save(added, deleted);
            db.Saved();
            added.Clear();
            deleted.Clear();
            return n;
        }
        public object GetObjectByKey(Type type, long key)
        {
            return db.Find(type, key);
        }
        public void Dispose()
        {
            if (!disposed)
                db.Closed();
            disposed = true;
            added.Clear();
            deleted.Clear();
            Connection.State = ConnectionState.Closed;
        }
    }
}
