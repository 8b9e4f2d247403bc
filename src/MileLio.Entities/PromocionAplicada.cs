/*
 * Records one use of a Promocion on a Factura or on a single FacturaLinea, both optional keys,
 * with the resulting DescuentoAplicado and FactorPuntosGenerados.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class PromocionAplicada : EntityBase<PromocionAplicada>
    {
        [Key]
        public long IDPromocionAplicada { get; set; }
        public long? IDFactura { get; set; }
        public Factura Factura { get; set; }
        public long? IDFacturaLinea { get; set; }
        public FacturaLinea FacturaLinea { get; set; }
        public long IDPromocion { get; set; }
        public Promocion Promocion { get; set; }
        /// <summary>
        /// Bare key with no navigation property, unlike the other references here.
        /// </summary>
        public long? IDPromocionesGrupo { get; set; }
        public decimal DescuentoAplicado { get; set; }
        public decimal FactorPuntosGenerados { get; set; }
    }
}
