/*
 * Records a compensation between payment methods as one batch of cash movements. It first checks
 * that the items, each converted into the given currency, add up exactly to the given amount. It
 * then creates one negative movement for the source payment method and one positive movement per
 * item, all using the same system movement type and batch GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MileLio.Common.BL;
using MileLio.Common.BL.ParamObjects;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Branch.BL
{
    public partial class FacturacionMgr : BranchBLManager
    {
        /// <summary>
        /// Returns the source movement first, then one movement per item in the order the items
        /// were given.
        /// </summary>
        internal List<MovimientoCaja> CompensarMediosPago(EntityID<TipoMedioPago> medioPago, EntityID<Moneda> moneda, EntityID<PlanPagos> planPagos, decimal monto, string descripcion, List<CompensacionMedioPagoItem> items)
        {
            decimal totalAux = 0;
            ProductoCommonMgr pMgr = new ProductoCommonMgr(Context, CallerUser, Empresa, Sucursal);
            foreach (var item in items)
            {
                totalAux += pMgr.ConvertPrecio(item.Monto, item.Moneda.GetEntityID<Moneda>(), moneda, false);
            }
            // With an empty item list the total is zero, so only a zero amount passes.
            if (totalAux != monto)
                throw new BusinessException(Messages.CompensacionMedioPago_MontoNoCoincide);

            // First() throws if no internal movement type with this code exists.
            var tipoMovimientoCaja = Context.EmptyTipoMovimientoCajaSet.Where(x => x.InternoSistema && x.Codigo == "COMP_MEDIO_PAGO").First();

            // The shared batch ID links the source movement and every item movement.
            var guid = Guid.NewGuid();
            // The negated amount takes the total out of the source method. Each item is credited
            // in its own currency, plan and amount.
            MovimientoCaja mc = CreateMovimientoCaja(tipoMovimientoCaja.GetEntityID(), medioPago, moneda, planPagos, -monto, descripcion,
                null, true, batchID: guid);

            List<MovimientoCaja> allMovs = new List<MovimientoCaja>() { mc };
            foreach (var item in items)
            {
                allMovs.Add(CreateMovimientoCaja(tipoMovimientoCaja.GetEntityID(), item.TipoMedioPago.GetEntityID<TipoMedioPago>(),
                    item.Moneda.GetEntityID<Moneda>(), item.PlanPagos.GetEntityID<PlanPagos>(), item.Monto, descripcion,
                null, true, batchID: guid));
            }
            return allMovs;
        }
    }
}
