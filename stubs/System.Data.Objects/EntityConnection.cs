// Stand-in for the EF4 EntityConnection to SQL Server (.NET Framework only): opens nothing, its transactions roll the in-memory database back.
namespace System.Data.Objects
{
    public class EntityConnection
    {
        private readonly Database db;
        internal EntityConnection(Database db)
        {
            this.db = db;
        }
        public ConnectionState State { get; internal set; }
        public void Open()
        {
            State = ConnectionState.Open;
        }
        public EntityTransaction BeginTransaction()
        {
            var back = db.Checkpoint(true);
            return new EntityTransaction(() =>
            {
                back();
                db.Saved();
            });
        }
    }
}
