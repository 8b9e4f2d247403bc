/*
 * Payment term on a Factura. It links the invoice, a TerminoPago and a Moneda through required IDs
 * with navigations, plus an amount and a description.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class FacturaTerminoPago : EntityBase<FacturaTerminoPago>
    {
        [Key]
        public long IDFacturaTerminoPago { get; set; }
        public long IDFactura { get; set; }
        public Factura Factura { get; set; }
        public long IDTerminoPago { get; set; }
        public TerminoPago TerminoPago { get; set; }
        public long IDMoneda { get; set; }
        public Moneda Moneda { get; set; }
        public decimal Monto { get; set; }
        public string Descripcion { get; set; }
    }
}
