/*
 * Supports billing with loyalty and credit cards: it converts loyalty points into an amount in a
 * chosen currency, finds a loyalty record by number or from a customer, and builds, for each
 * credit card in the branch's payment plans, the plans and current financial promotions offered,
 * both for the card alone and for each bank in the company's country.
 */
using MileLio.Commons;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;
using MileLio.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MileLio.Branch.BL
{
    public partial class FacturacionMgr : BranchBLManager
    {
        #region Internals

        internal decimal ConvertPuntosToMoneda(decimal puntos, EntityID<Moneda> moneda, TarjetaFidelizacion tarjeta, bool invertirValoresCompraVentaAUtilizar = false)
        {
            // The flag picks the rate: TasaConversionMLPuntos when set, TasaConversionPuntosML
            // otherwise. Points times rate gives an amount in the company's currency, which
            // ConvertPrecio then turns into the target currency; for example, 100 points at a rate
            // of 0.5 gives 50 before conversion.
            if (invertirValoresCompraVentaAUtilizar)
                return new Common.BL.ProductoCommonMgr(Context, CallerUser, Empresa, Sucursal).ConvertPrecio(puntos * tarjeta.TasaConversionMLPuntos, this.Empresa.Moneda.GetEntityID(), moneda, false);
            else
                return new Common.BL.ProductoCommonMgr(Context, CallerUser, Empresa, Sucursal).ConvertPrecio(puntos * tarjeta.TasaConversionPuntosML, this.Empresa.Moneda.GetEntityID(), moneda, false);
        }

        internal FidelizacionCliente SearchTarjetaFidelizacion(long numero)
        {
            return Context.FidelizacionClienteSet.Where(x => x.Numero == numero).FirstOrDefault();
        }

        internal FidelizacionCliente GetTarjetaFidelizacion(ClienteRetail cliente)
        {
            // A null customer, or one with no loyalty records, yields null.
            if (cliente != null) return cliente.Fidelizaciones.FirstOrDefault(); 

            return null;
        }

        internal List<Tuple<TarjetaCredito, Banco, List<object>>> GetPlanesYPromosHabilitadasSucursal()
        {
            var bancos = Context.EmptyBancoSet.Where(x => x.IDPais == this.Empresa.IDPais).ToList();
            var plPagos = GetPlanesPagoSucursal();
            var tcs = plPagos.Select(x => x.TarjetaCredito).Distinct().ToList();

            // Only promotions flagged IsVigente on this branch are kept.
            var promociones = Context.EmptySucursalSet.Where(x => x.IDSucursal == this.Sucursal.ID).Select(x => x.PromocionesFinancieras).FirstOrDefault().Where(x => x.IsVigente).ToList();

            var result = new List<Tuple<TarjetaCredito,Banco,List<object>>>();

            foreach (var tarjeta in tcs)
            {
                var planes = plPagos.Where(x => x.IDTarjetaCredito == tarjeta.ID).ToList();
                var idsPlanes = planes.Select(x => x.ID).ToList();
                // The first entry for each card has a null bank. It holds the card's plans plus
                // promotions that name the card and whose template includes one of those plans.
                var tuple = new Tuple<TarjetaCredito, Banco,List<object>>(tarjeta, null, new List<object>());
                tuple.Item3.AddRange(planes);
                tuple.Item3.AddRange(promociones.Where(x => x.TarjetasCredito.Any(y => y.IDTarjetaCredito == tarjeta.ID) && x.Planilla.PlanesPagos.Any(y => idsPlanes.Contains(y.IDPlanPagos))));

                result.Add(tuple);

                // Each bank adds one entry: a copy of the card-level items plus that bank's
                // promotions for the card, so a card with 3 banks yields 4 entries.
                foreach (var banco in bancos)
                {
                    var item = new List<object>();
                    item.AddRange(tuple.Item3);
                    item.AddRange(promociones.Where(x => x.IDBanco == banco.ID && x.TarjetasCredito.Any(y => y.IDTarjetaCredito == tarjeta.ID)));
                    result.Add(new Tuple<TarjetaCredito, Banco, List<object>>(tarjeta, banco, item));
                }
            }

            return result;
           
        }
        #endregion
    }
}
