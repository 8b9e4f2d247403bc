// Stand-in for an EF4/SQL Server transaction (.NET Framework only): disposed without Commit, it puts the in-memory database back as it was at its start.
namespace System.Data.Objects
{
    public class EntityTransaction : IDisposable
    {
        private Action rollback;
        internal EntityTransaction(Action rollback)
        {
            this.rollback = rollback;
        }
        public void Commit()
        {
            rollback = null;
        }
        public void Dispose()
        {
            rollback?.Invoke();
            rollback = null;
        }
    }
}
