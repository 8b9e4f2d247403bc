/*
 * Payment-method support for invoicing: checks that a voucher can be used at this branch, lists
 * which branches' vouchers it accepts and which voucher types the POS sells, and helps with credit
 * cards (branch plans, lookup by id or TransAct ticket, collection date). SearchVale reports
 * problems as a message rather than throwing, and hands the grace-period check to a DocumentoMgr
 * built on the same Context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Common.BL.ParamObjects;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Branch.BL
{
    public partial class FacturacionMgr : BranchBLManager
    {
        #region Vales

        // El vale y si puede usarse en esta sucursal: emitido en una sucursal autorizada, no usado, no cancelado y no vencido
        internal SearchValeParam SearchVale(EntityID<Vale> id)
        {
            // A null id throws, but an unknown id only yields a message.
            if (id == null)
                throw new ArgumentNullException("id");
            var vale = Context.EmptyValeSet.FilterEmpresaAndBorrados(Empresa).FirstOrDefault(x => x.IDDocumento == id.ID);
            var result = new SearchValeParam { Vale = vale };
            // The checks run in order, and only the first that fails sets Mensaje.
            if (vale == null)
                result.Mensaje = StringUtils.FormatString(Messages.Vale_NoExiste, id.ID);
            else if (!SucursalAutorizadaRecepcionVale(new EntityID<Sucursal>(vale.IDSucursal)))
                result.Mensaje = Messages.Vale_SucursalNoAutorizada;
            else if (vale.Utilizado)
                result.Mensaje = StringUtils.FormatString(Messages.Vale_Utilizado, vale.FechaUso);
            else if (vale.FechaCancelacion.HasValue)
                result.Mensaje = StringUtils.FormatString(Messages.Vale_Cancelado, vale.FechaCancelacion);
            else if (vale.FechaVencimiento < DateTime.Today && !new DocumentoMgr(Context, CallerUser, Sucursal, Pos).CanUseValeVencidoAutomaticamente(vale))
                result.Mensaje = StringUtils.FormatString(Messages.Vale_Vencido, vale.FechaVencimiento);
            // PuedeUtilizarse is true only when the voucher exists and no check failed.
            result.PuedeUtilizarse = vale != null && result.Mensaje == null;
            return result;
        }

        // Sucursales cuyos vales recibe esta sucursal
        internal List<Sucursal> SucursalesAutorizadasRecepcionVale()
        {
            return Context.EmptySucursalSet.Where(x => x.IDSucursal == Sucursal.ID)
                .SelectMany(x => x.SucursalesAutorizadasRecepcionVale).ToList();
        }

        internal bool SucursalAutorizadaRecepcionVale(EntityID<Sucursal> idSucursal)
        {
            // The branch's own vouchers are accepted without querying the list.
            return idSucursal.ID == Sucursal.ID || SucursalesAutorizadasRecepcionVale().Any(x => x.IDSucursal == idSucursal.ID);
        }

        // Tipos de documento de vale que se venden en el menu de este POS
        internal List<TipoDocumento> GetTiposDocumentosForVentaVale()
        {
            return Context.EmptyConfiguracionMenuPOSSet.Where(x => x.IDPOS == Pos.ID && x.TipoDoc == TipoDoc.Vale)
                .OrderBy(x => x.Orden).Select(x => x.TipoDocumento).Distinct().ToList();
        }

        #endregion

        #region Tarjetas de credito

        internal List<PlanPagos> GetPlanesPagoSucursal()
        {
            return Context.EmptySucursalSet.Where(x => x.IDSucursal == Sucursal.ID)
                .SelectMany(x => x.PlanesPagos).ToList();
        }

        internal FacturaMedioPago GetMedioPagoTarjetaCredito(EntityID<FacturaMedioPago> id)
        {
            if (id == null)
                throw new ArgumentNullException("id");
            // Only credit card payments match, so an id of another payment kind throws not found.
            var mp = Context.EmptyFacturaMedioPagoSet.FirstOrDefault(x => x.IDFacturaMediopago == id.ID && x.TipoMPago == TipoMPago.TarjetaCredito);
            if (mp == null)
                throw new EntityNotFoundException(typeof(FacturaMedioPago), id.ID);
            return mp;
        }

        // Pago con tarjeta de esta sucursal con ese numero de documento (ticket) de TransAct
        internal FacturaMedioPago SearchMedioPagoTC(string docTransact)
        {
            // With several matches, the highest id wins; with none, the result is null.
            return Context.EmptyFacturaMedioPagoSet
                .Where(x => x.TarjetaCreditoNroTicket == docTransact && x.Factura.IDSucursal == Sucursal.ID)
                .OrderByDescending(x => x.IDFacturaMediopago).FirstOrDefault();
        }

        // Fecha de la factura (hoy si aun no tiene) mas los dias de cobro del plan de pagos
        internal DateTime GetFechaCobroMedioPagoTarjeta(FacturaMedioPago mp)
        {
            long idPlanPagos = mp.ReferenceID(x => x.TarjetaCreditoPlanPagos);
            var plan = Context.EmptyPlanPagosSet.FirstOrDefault(x => x.IDPlanPagos == idPlanPagos);
            if (plan == null)
                throw new EntityNotFoundException(typeof(PlanPagos), idPlanPagos);
            // An unset (default) invoice date means today. Example: invoice on the 1st with a plan
            // of 30 collection days gives the 31st.
            var fecha = mp.Factura != null && mp.Factura.FechaDocumento != default(DateTime) ? mp.Factura.FechaDocumento : DateTime.Today;
            return fecha.Date.AddDays(plan.DiasCobro);
        }

        #endregion
    }
}
