/*
 * One payment amount together with its currency, payment type and payment plan.
 */
using MileLio.Entities;

namespace MileLio.Common.BL.ParamObjects
{
    public class CompensacionMedioPagoItem
    {
        public decimal Monto { get; set; }
        public Moneda Moneda { get; set; }
        public TipoMedioPago TipoMedioPago { get; set; }
        public PlanPagos PlanPagos { get; set; }
    }
}
