/*
 * Entity pairing a FacturaMedioPago with a MontoPago amount, linked only by its raw ID, with no
 * navigation property.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class FacturaMedioPagoRetencion : EntityBase<FacturaMedioPagoRetencion>
    {
        [Key]
        public long IDFacturaMedioPagoRetencion { get; set; }
        public long IDFacturaMedioPago { get; set; }
        public decimal MontoPago { get; set; }
    }
}
