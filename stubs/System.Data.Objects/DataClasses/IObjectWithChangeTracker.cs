// Stand-in for EF4 (System.Data.Objects.DataClasses, .NET Framework only): a self-tracking entity.
namespace System.Data.Objects.DataClasses
{
    public interface IObjectWithChangeTracker
    {
        ObjectChangeTracker ChangeTracker { get; }
    }
}
