/*
 * One line of a Remito: a required SKUEmpresa and the quantity to send, a decimal so fractional
 * amounts fit.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class RemitoLinea : EntityBase<RemitoLinea>
    {
        [Key]
        public long IDRemitoLinea { get; set; }
        public long IDRemito { get; set; }
        public Remito Remito { get; set; }
        public long IDSKUEmpresa { get; set; }
        public SKUEmpresa SKUEmpresa { get; set; }
        public decimal CantidadEnviar { get; set; }
    }
}
