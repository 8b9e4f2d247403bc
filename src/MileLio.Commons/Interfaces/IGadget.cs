/*
 * Contract that exposes only a long IDImplementacion.
 */
namespace MileLio.Commons.Interfaces
{
    public interface IGadget
    {
        long IDImplementacion { get; }
    }
}
