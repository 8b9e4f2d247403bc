/*
 * A promotion from an optional Banco and an optional Planilla, for the TarjetasCredito listed,
 * over a required date range.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class PromocionFinanciera : EntityBase<PromocionFinanciera>
    {
        [Key]
        public long IDPromocionFinanciera { get; set; }
        public long? IDBanco { get; set; }
        public Banco Banco { get; set; }
        public long? IDPlanilla { get; set; }
        public Planilla Planilla { get; set; }
        public DateTime VigenciaDesde { get; set; }
        public DateTime VigenciaHasta { get; set; }
        /// <summary>
        /// Compares dates only against the local clock, both ends inclusive, so a range ending
        /// today is current all day whatever time of day VigenciaHasta holds.
        /// </summary>
        public bool IsVigente => VigenciaDesde.Date <= DateTime.Today && VigenciaHasta.Date >= DateTime.Today;
        public List<TarjetaCredito> TarjetasCredito { get; set; } = new List<TarjetaCredito>();
    }
}
