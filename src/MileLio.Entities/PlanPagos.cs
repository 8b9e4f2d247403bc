/*
 * Named plan tied to one required TarjetaCredito, with a day count in DiasCobro and an
 * ImpuestoIvaInteres that may be absent, as its key is nullable.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class PlanPagos : EntityBase<PlanPagos>
    {
        [Key]
        public long IDPlanPagos { get; set; }
        public string Nombre { get; set; }
        public int DiasCobro { get; set; }
        public long IDTarjetaCredito { get; set; }
        public TarjetaCredito TarjetaCredito { get; set; }
        public long? IDImpuestoIvaInteres { get; set; }
        public Impuesto ImpuestoIvaInteres { get; set; }
    }
}
