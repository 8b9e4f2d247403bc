// Stand-in for EF4 (System.Data.Objects.DataClasses, .NET Framework only): the state of a self-tracking entity.
namespace System.Data.Objects.DataClasses
{
    public enum EntityState
    {
        Unchanged,
        Added,
        Modified,
        Deleted
    }
}
