/*
 * Loyalty account with a number and a point balance, tied to a required TarjetaFidelizacion and an
 * optional ClienteRetail. The Cliente navigation pairs with IDCliente through the "ID" prefix
 * rule.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class FidelizacionCliente : EntityBase<FidelizacionCliente>
    {
        [Key]
        public long IDFidelizacionCliente { get; set; }
        public long Numero { get; set; }
        public decimal Puntos { get; set; }
        public long IDTarjetaFidelizacion { get; set; }
        public TarjetaFidelizacion TarjetaFidelizacion { get; set; }
        public long? IDCliente { get; set; }
        public ClienteRetail Cliente { get; set; }
    }
}
