/*
 * One value line of an ArqueoCaja. It has a currency, an optional payment type, plan, vale
 * document type or manual movement type, and real and theoretical amounts.
 */
using System.ComponentModel.DataAnnotations;
using MileLio.Commons.Utils;

namespace MileLio.Entities
{
    public class ArqueoValorCaja : EntityBase<ArqueoValorCaja>
    {
        [Key]
        public long IDArqueoValorCaja { get; set; }
        public long IDArqueoCaja { get; set; }
        public ArqueoCaja ArqueoCaja { get; set; }
        public long IDMoneda { get; set; }
        public Moneda Moneda { get; set; }
        public long? IDTipoMedioPago { get; set; }
        public TipoMedioPago TipoMedioPago { get; set; }
        public long? IDPlanPagos { get; set; }
        public PlanPagos PlanPagos { get; set; }
        public long? IDTipoDocVale { get; set; }
        public long? IDTipoMovCajaManual { get; set; }
        /// <summary>
        /// Says whether the line is a MedioPago, a ValeFaltante or a ValeSobrante.
        /// </summary>
        public TipoValorArqueo TipoValorArqueo { get; set; }
        public string Nombre { get; set; }
        /// <summary>
        /// The real and theoretical amounts each come in a plain form and an ML form.
        /// </summary>
        public decimal MontoReal { get; set; }
        public decimal MontoRealML { get; set; }
        public decimal MontoTeorico { get; set; }
        public decimal MontoTeoricoML { get; set; }
    }
}
