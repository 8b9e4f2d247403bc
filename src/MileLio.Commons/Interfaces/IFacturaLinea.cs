/*
 * Read-only invoice line: tax, exempt flag, unit price and quantity.
 */
namespace MileLio.Commons.Interfaces
{
    public interface IFacturaLinea
    {
        decimal Impuesto { get; }
        bool EsExento { get; }
        decimal PrecioUnitario { get; }
        decimal Cantidad { get; }
    }
}
