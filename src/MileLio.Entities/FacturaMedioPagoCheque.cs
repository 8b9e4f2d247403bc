/*
 * Entity pairing a document ID with a MontoPago amount, linked by ID only, with no navigation
 * property.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class FacturaMedioPagoCheque : EntityBase<FacturaMedioPagoCheque>
    {
        [Key]
        public long IDFacturaMedioPagoCheque { get; set; }
        public long IDDocumento { get; set; }
        public decimal MontoPago { get; set; }
    }
}
