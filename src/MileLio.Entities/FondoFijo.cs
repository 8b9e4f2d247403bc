/*
 * Amount held per Caja and per currency, keyed by IDFondoFijo. The currency is referenced by ID
 * only, with no navigation property.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class FondoFijo : EntityBase<FondoFijo>
    {
        [Key]
        public long IDFondoFijo { get; set; }
        public long IDCaja { get; set; }
        public Caja Caja { get; set; }
        public long IDMoneda { get; set; }
        public decimal Monto { get; set; }
    }
}
