/*
 * Promotion valid from VigenciaDesde to an optional VigenciaHasta, carrying a discount percentage
 * and a points factor.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Promocion : EntityBase<Promocion>
    {
        [Key]
        public long IDPromocion { get; set; }
        public DateTime VigenciaDesde { get; set; }
        public DateTime? VigenciaHasta { get; set; }
        public decimal PorcentajeDescuento { get; set; }
        public decimal FactorPuntos { get; set; }
    }
}
