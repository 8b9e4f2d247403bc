/*
 * Holds a day count, DiasVencimientoFactura, as a plain int under its key.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class TerminoPago : EntityBase<TerminoPago>
    {
        [Key]
        public long IDTerminoPago { get; set; }
        public int DiasVencimientoFactura { get; set; }
    }
}
