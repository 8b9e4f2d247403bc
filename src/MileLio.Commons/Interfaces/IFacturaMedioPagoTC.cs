/*
 * Read-only credit card payment: amount, card number and authorization.
 */
namespace MileLio.Commons.Interfaces
{
    public interface IFacturaMedioPagoTC
    {
        decimal Monto { get; }
        string TarjetaCreditoNumero { get; }
        string TarjetaCreditoAutorizacion { get; }
    }
}
