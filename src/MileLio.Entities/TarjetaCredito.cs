/*
 * Holds only its key; PlanPagos and PromocionFinanciera refer to it.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class TarjetaCredito : EntityBase<TarjetaCredito>
    {
        [Key]
        public long IDTarjetaCredito { get; set; }
    }
}
