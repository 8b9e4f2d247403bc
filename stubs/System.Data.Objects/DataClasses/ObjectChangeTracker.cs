// Stand-in for EF4 (System.Data.Objects.DataClasses, .NET Framework only): the change tracker of a self-tracking entity.
namespace System.Data.Objects.DataClasses
{
    public class ObjectChangeTracker
    {
        public EntityState State { get; set; }
        public bool ChangeTrackingEnabled { get; set; }
    }
}
