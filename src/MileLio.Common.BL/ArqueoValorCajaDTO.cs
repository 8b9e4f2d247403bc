/*
 * Holds one counted value of a cash count: what it is (value type, payment type, plan, voucher
 * document type, currency), its expected and counted amounts and the manual cash movements
 * attached to it.
 */
using System.Collections.Generic;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class ArqueoValorCajaDTO
    {
        public EntityID<ArqueoValorCaja> ID { get; set; }
        public TipoValorArqueo TipoValorArqueo { get; set; }
        public PlanPagos PlanPagos { get; set; }
        public long? IDPlanPagos { get; set; }
        public long? IDTipoDocVale { get; set; }
        public string Nombre { get; set; }
        public long IDTipoMovCajaManual { get; set; }
        public TipoMedioPago TipoMedioPago { get; set; }
        public Moneda Moneda { get; set; }
        public decimal MontoReal { get; set; }
        public decimal MontoTeorico { get; set; }
        public List<MovimientoCaja> MovimientosCajaManuales { get; set; } = new List<MovimientoCaja>();
        /// <summary>
        /// The explicit IDPlanPagos wins; PlanPagos.IdOrNull() is used only when that id is null.
        /// </summary>
        public long? GetIdPlanPagos()
        {
            return IDPlanPagos ?? PlanPagos.IdOrNull();
        }
        /// <summary>
        /// The copy gets a new movements list, so adding or removing movements there does not touch
        /// the original, but both lists hold the same MovimientoCaja objects.
        /// </summary>
        public ArqueoValorCajaDTO Clone()
        {
            var copia = (ArqueoValorCajaDTO)MemberwiseClone();
            copia.MovimientosCajaManuales = new List<MovimientoCaja>(MovimientosCajaManuales);
            return copia;
        }
    }
}
