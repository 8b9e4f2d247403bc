/*
 * Invoice registration and related helpers. CreateFacturaPrivate needs an open box; it stamps the
 * invoice with company, branch, POS, cashier and opening, numbers non-manual types, and gets
 * totals from GetReturnFactura. It then generates stock and cash movements, uses up paying
 * vouchers and loyalty points, issues a change voucher, credits earned points, and finally applies
 * the invoice without saving. SuspenderFactura stores a draft with none of these steps, and the
 * static change helper opens its own context.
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
        /// The currency code whose change is returned as the dollar change in
        /// GetVueltoConMedioPagoEfectivo.
        /// </summary>
        private const string CodigoMonedaUSD = "USD";

        #region Facturacion

        // Registra la factura en la apertura actual de la caja del POS: numeracion, movimientos de stock y de caja,
        // vales usados como pago, vale por el vuelto y puntos de fidelizacion
        internal ReturnFacturacion CreateFacturaPrivate(TipoFactura tipoFactura, Factura factura, Vale valeManual, EntityID<FidelizacionCliente> idTarjetaFidelizacion,
            decimal vueltoMonedaLocal, decimal vueltoMonedaUSD, bool isAnulacion)
        {
            // A closed box throws before the invoice is touched.
            var apertura = GetAperturaCajaActual();
            if (apertura == null)
                throw new BusinessException(Messages.MovimientoCaja_CajaCerrada);
            long idTipoDoc = factura.ReferenceID(x => x.TipoDocumento);
            TipoDocumento tipoDoc = Context.EmptyTipoDocumentoSet.Single(x => x.IDTipoDocumento == idTipoDoc);
            factura.IDTipoDocumento = idTipoDoc;
            factura.IDArqueoApertura = apertura.Item1.ID;
            factura.TipoFactura = tipoFactura;
            factura.IDEmpresa = Empresa.ID;
            factura.IDSucursal = Sucursal.ID;
            factura.IDPOS = Pos.ID;
            factura.IDCajero = CallerUser.ID;
            factura.Suspendida = false;
            if (idTarjetaFidelizacion != null)
                factura.IDFidelizacionCliente = idTarjetaFidelizacion.ID;
            // Manual types keep the date, series and number the caller set.
            if (!tipoDoc.Manual)
            {
                factura.FechaDocumento = CommonFacade.FechaActual();
                factura.SerieInterna = tipoDoc.SerieInterna;
                factura.NumeroInterno = new DocumentoCommonMgr(Context, CallerUser, Empresa, Sucursal).GetSiguienteNumeroInterno(tipoDoc);
            }
            // The name is built after numbering so it includes the series and number.
            factura.Nombre = tipoDoc.Nombre + " " + factura.SerieYNroInterno;
            // Como el fix-up de las STE: FK desde la navegacion (AnularFactura solo asigna TipoMedioPago)
            factura.MediosPago.ForEach(x => x.IDTipoMedioPago = x.ReferenceID(m => m.TipoMedioPago));
            // Loads the currency and the payment navigations (type, voucher, loyalty card) that
            // the steps below read.
            Context.LoadPropertiesIfNull(factura, x => x.Moneda, x => x.MediosPago[0].TipoMedioPago, x => x.MediosPago[0].Vale,
                x => x.MediosPago[0].TarjetaFidFidelizacionCliente);
            FidelizacionCliente fidelizacion = idTarjetaFidelizacion == null ? null
                : Context.EmptyFidelizacionClienteSet.Single(x => x.IDFidelizacionCliente == idTarjetaFidelizacion.ID);
            // A null result means the payments don't cover the total; that is accepted only for a
            // cancellation, which continues with an empty result.
            ReturnFacturacion ret = GetReturnFactura(factura, fidelizacion == null ? null : fidelizacion.TarjetaFidelizacion, tipoDoc.EsDevolucion, isAnulacion);
            if (ret == null && !isAnulacion)
                throw new BusinessException(Messages.Facturacion_PagosNoCubrenTotal);
            ret = ret ?? new ReturnFacturacion();
            GenerateMovimientosStockFactura(factura, tipoDoc);
            // En una anulacion se devuelve lo que quedo en caja: los pagos menos el vuelto
            if (isAnulacion && vueltoMonedaLocal == 0 && vueltoMonedaUSD == 0)
                vueltoMonedaLocal = ret.VueltoEfectivoEnMonedaFactura;
            GenerateMovimientosDeCajaFactura(factura, tipoDoc, vueltoMonedaLocal, vueltoMonedaUSD);
            // Los movimientos de los pagos llegan a la factura sin apertura ni cotizacion
            factura.MovimientosCaja.Where(x => !x.IDArqueoApertura.HasValue).ToList().ForEach(x => CreateMovimientoCaja(x));
            // En una anulacion AnularFactura ya libero los vales, y los puntos no se descuentan
            foreach (var mp in isAnulacion ? new List<FacturaMedioPago>() : factura.MediosPago)
            {
                if (mp.TipoMPago == TipoMPago.Vale)
                {
                    // The voucher may come through the navigation or through ValeTemp; it is
                    // stamped as used now and linked to this payment.
                    var vale = mp.Vale ?? mp.ValeTemp;
                    vale.StartTracking();
                    vale.FechaUso = DateTime.Now;
                    vale.FacturaMedioPagoUso = mp;
                    mp.Vale = vale;
                    Context.ApplyChanges(vale);
                }
                else if (mp.TipoMPago == TipoMPago.TarjetaFidelizacion)
                {
                    mp.TarjetaFidFidelizacionCliente.StartTracking();
                    // Points drop by the payment amount as is: 200 points with a payment of 50
                    // leave 150.
                    mp.TarjetaFidFidelizacionCliente.Puntos -= mp.Monto;
                    Context.ApplyChanges(mp.TarjetaFidFidelizacionCliente);
                }
            }
            // A change voucher is issued only when some change is given as a voucher.
            if (ret.VueltoValeEnMonedaFactura > 0)
            {
                TipoDocumento tipoDocVale = GetTipoDocumentoValeAutoGenerado(tipoDoc);
                if (tipoDocVale == null)
                    throw new BusinessException(StringUtils.FormatString(Messages.Facturacion_TipoDocSinTipoDocGeneracionVale, tipoDoc.Nombre));
                Vale vale = valeManual ?? new Vale
                {
                    IDTipoDocumento = tipoDocVale.IDTipoDocumento,
                    SerieInterna = tipoDocVale.SerieInterna,
                    NumeroInterno = new DocumentoCommonMgr(Context, CallerUser, Empresa, Sucursal).GetSiguienteNumeroInterno(tipoDocVale)
                };
                vale.IDEmpresa = Empresa.ID;
                vale.IDSucursal = Sucursal.ID;
                vale.IDCliente = factura.IDCliente;
                vale.IDMoneda = factura.IDMoneda;
                vale.FechaDocumento = factura.FechaDocumento;
                vale.Monto = ret.VueltoValeEnMonedaFactura;
                factura.ValeAutoGenerado = vale;
                ret.ValeVuelto = vale;
                Context.ApplyChanges(vale);
            }
            // The test is != 0, so a negative PuntosGenerados subtracts points.
            if (fidelizacion != null && ret.PuntosGenerados != 0)
            {
                fidelizacion.StartTracking();
                fidelizacion.Puntos += ret.PuntosGenerados;
                Context.ApplyChanges(fidelizacion);
            }
            // The invoice is applied last, after the vouchers and loyalty records it references.
            Context.ApplyChanges(factura);
            return ret;
        }

        // Guarda la factura como suspendida: sin numerar, sin apertura de caja y sin movimientos
        internal void SuspenderFactura(Factura factura, TipoDocumento tipoDoc)
        {
            factura.IDTipoDocumento = tipoDoc.IDTipoDocumento;
            factura.IDEmpresa = Empresa.ID;
            factura.IDSucursal = Sucursal.ID;
            factura.IDPOS = Pos.ID;
            factura.IDCajero = CallerUser.ID;
            factura.FechaDocumento = CommonFacade.FechaActual();
            // A suspended invoice has no number, so its name uses the date and time, such as
            // "31/01/2024 18:05" after the type name.
            factura.Nombre = tipoDoc.Nombre + " " + factura.FechaDocumento.ToString("dd/MM/yyyy HH:mm");
            factura.Suspendida = true;
            // Without an opening, the draft is left out of the box's counts.
            factura.IDArqueoApertura = null;
            Context.ApplyChanges(factura);
        }

        internal Factura SearchFactura(EntityID<Factura> idFactura, bool soloEstaSucursal)
        {
            if (idFactura == null)
                throw new ArgumentNullException("idFactura");
            // With soloEstaSucursal false, an invoice from any branch of the company can be
            // returned.
            return Context.EmptyFacturaSet.FilterEmpresaAndBorrados(Empresa)
                .FirstOrDefault(x => x.IDDocumento == idFactura.ID && (!soloEstaSucursal || x.IDSucursal == Sucursal.ID));
        }

        // Ultima factura no impresa, ni suspendida ni manual, de la apertura actual de la caja (solo de este POS o de toda la caja)
        internal EntityID<Factura> UltimoIDFacturaTemp(bool soloPosActual)
        {
            var apertura = GetAperturaCajaActual();
            if (apertura == null)
                return null;
            // The most recent match is the one with the highest IDDocumento.
            return Context.EmptyFacturaSet
                .Where(x => x.IDArqueoApertura == apertura.Item1.ID && !x.FechaImpresion.HasValue && !x.Suspendida && !x.IngresoManual
                            && (!soloPosActual || x.IDPOS == Pos.ID))
                .OrderByDescending(x => x.IDDocumento)
                .FirstOrDefault().GetEntityID();
        }

        // Transacciones confirmadas no facturadas (facturas suspendidas) de la caja del POS, las que anota el cierre de caja
        internal bool AreFacturasSuspendidasTransact()
        {
            // The match is on the POS's cash box, so suspended invoices of other POS that share
            // that box also count.
            return Context.EmptyFacturaSet.FilterEmpresaAndBorrados(Empresa)
                .Any(x => x.Suspendida && x.IDSucursal == Sucursal.ID && x.POS.IDCajaAcumula == Pos.IDCajaAcumula);
        }

        #endregion

        #region Vuelto y puntos

        // Vuelto entregado en la moneda del pago en efectivo: el de moneda local o el de dolares
        public static decimal GetVueltoConMedioPagoEfectivo(long idMoneda, decimal vueltoMonedaLocal, decimal vueltoMonedaUSD, TipoMedioPago efectivo)
        {
            // Any payment that isn't cash gives no change.
            if (efectivo == null || efectivo.TipoMPago != TipoMPago.Efectivo)
                return 0;
            // The method is static and has no manager context, so it opens and disposes its own.
            using (var ctx = new MileLioEntities())
            {
                // A currency that is any company's local currency gets the local change; the
                // dollar currency gets the dollar change; any other gets 0.
                if (ctx.EmpresaSet.Any(x => x.IDMonedaLocal == idMoneda))
                    return vueltoMonedaLocal;
                return ctx.EmptyMonedaSet.Any(x => x.IDMoneda == idMoneda && x.Codigo == CodigoMonedaUSD) ? vueltoMonedaUSD : 0;
            }
        }

        // Inversa de ConvertPuntosToMoneda
        internal decimal ConvertMonedaToPuntos(decimal monto, EntityID<Moneda> moneda, TarjetaFidelizacion tarjeta, bool invertirValoresCompraVentaAUtilizar = false)
        {
            // The amount is first converted to the company currency. Example: 100 with a rate of
            // 10 gives 10 points; the flag switches which of the card's two rates divides.
            decimal montoML = new ProductoCommonMgr(Context, CallerUser, Empresa, Sucursal).ConvertPrecio(monto, moneda, this.Empresa.Moneda.GetEntityID(), false);
            return montoML / (invertirValoresCompraVentaAUtilizar ? tarjeta.TasaConversionMLPuntos : tarjeta.TasaConversionPuntosML);
        }

        #endregion
    }
}
