/*
 * Reverses a stored invoice (Factura) by staging changes on the shared Context. RollBackFactura
 * loads the invoice and its related data, then checks that it may be removed: it must be manual or
 * lack a preprinted number, and it must belong to the currently open cash session. It then deletes
 * the invoice's cash and stock movements and posts compensating stock and voucher cash entries. It
 * releases vouchers used as payment, restores loyalty points and unlinks related documents, then
 * deletes generated vouchers and the invoice itself. AreFacturasSuspendidas and
 * GetTipoDocumentoContraDocumento are small lookups.
 */
using System;
using System.Linq;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;
using System.Data.Objects.DataClasses;
using MileLio.Common.BL;

namespace MileLio.Branch.BL
{
    public partial class FacturacionMgr
    {
        /// <summary>
        /// True when at least one invoice left by FilterEmpresaAndBorrados for this Empresa has
        /// Suspendida set.
        /// </summary>
        internal bool AreFacturasSuspendidas()
        {
            return Context.EmptyFacturaSet.FilterEmpresaAndBorrados(Empresa).Where(x => x.Suspendida).Any();
        }

        internal void RollBackFactura(EntityID<Factura> factura)
        {
            // Single throws if no invoice, or more than one, has this ID; the includes load both
            // vouchers and the forms together with the invoice.
            var facturaRemove = Context.EmptyFacturaSet
                .Include(x => x.ValeAutoGenerado).Include(x => x.ValeVendido).Include(x => x.Formularios)
                .Where(x => x.IDDocumento == factura.ID).Single();

            // These loads fill navigation data only when it is missing, so the
            // FacturasContraDocumento loop and Remitos.Clear below work on populated collections.
            Context.LoadPropertiesIfNull(facturaRemove, x => x.Lineas[0].PromocionesAplicadas);
            Context.LoadPropertiesIfNull(facturaRemove, x => x.FacturasContraDocumento);
            Context.LoadPropertiesIfNull(facturaRemove, x => x.Remitos);

            // Se borran sólo las facturas manuales o que aún no han sido impresas (no tienen SerieYNroPreimpreso)
            if (!facturaRemove.IngresoManual && !StringUtils.IsNullOrWhiteSpace(facturaRemove.SerieYNroPreimpreso))
                throw new BusinessException(Messages.RollBackFactura_SoloManualesONoImpresas);

            // Verificar que la factura a eliminar fue creada en la caja actual. Sino, dará un error cuando se quiera eliminar el MovimientoCaja
            //porque la caja ya no estará abierta
            var apCaja = this.GetAperturaCajaActual();
            // A null apCaja means no cash session is open; otherwise the invoice's
            // IDArqueoApertura must equal the open session's ID in Item1.
            if (apCaja == null || apCaja.Item1.ID != facturaRemove.IDArqueoApertura)
                throw new BusinessException(Messages.RollbackFactura_BorrarFacturaDeOtraCaja);

            // Se borran todos los movimientos de caja asociados a la factura en cuestión.
            var movsCaja = Context.EmptyMovimientoCajaSet.Where(x => x.IDDocumento == factura.ID).ToList();
            // The query result is materialized first so that movsStock, though marked for
            // deletion, can still be read below to build compensating entries.
            movsCaja.ForEach(x => Context.DeleteObject(x));

            // Se borran todos los movimientos de stock asociados a la factura en cuestión.
            var movsStock = Context.EmptyMovimientoStockSet.Where(x => x.IDDocumento == factura.ID).ToList();
            movsStock.ForEach(x => Context.DeleteObject(x));

            // Runs with the current caller user, the branch's company and the branch.
            var stockMgr = new StockCommonMgr(Context, base.CallerUser, Sucursal.Empresa, Sucursal);

            // Each deleted stock movement gets a counterpart with negated quantity: a sale entry
            // of -3 units yields +3 with the same SKU, location and document, the current time and
            // "(Extorno) " before the original observations.
            stockMgr.CreateMovimientosStock(
                movsStock.Select(
                    movStock => new MovimientoStock()
                        {
                            Cantidad = -movStock.Cantidad, // Se debe compensar el movimiento original
                            IDTipoMovimiento = movStock.IDTipoMovimiento,
                            IDSKUEmpresa = movStock.IDSKUEmpresa,
                            IDDocumento = movStock.IDDocumento,
                            IDUsrResponsable = movStock.IDUsrResponsable,
                            IDUbicacion = movStock.IDUbicacion,
                            Fecha = DateTime.Now,
                            Observaciones = "(Extorno) " + movStock.Observaciones,
                            IDSucursal = movStock.IDSucursal
                        }
                    ).ToList());

            if (facturaRemove.ValeVendido != null)
            {
                // SingleOrDefault throws if more than one cash movement references the sold
                // voucher, and returns null if none does.
                var movCajaVale = Context.EmptyMovimientoCajaSet.Where(x => x.IDDocumento == facturaRemove.ValeVendido.ID).SingleOrDefault();
                if (movCajaVale != null)
                {
                    // The internal invoice number is appended before the description is copied, so
                    // the reversal reads "(Extorno) <description>(*<number>)" and the original
                    // carries the same marker.
                    movCajaVale.Descripcion += StringUtils.FormatString("(*{0})", facturaRemove.SerieYNroInterno);

                    // Same cash, currency and payment type as the original with the amount
                    // negated; IDFacturaMedioPago is null, so the reversal isn't tied to an
                    // invoice payment line.
                    var cajaMovRevertido = new MovimientoCaja()
                                                     {
                                                         IDTipoMovimientoCaja = movCajaVale.IDTipoMovimientoCaja,
                                                         IDCaja = movCajaVale.IDCaja,
                                                         IDMoneda = movCajaVale.IDMoneda,
                                                         IDTipoMedioPago = movCajaVale.IDTipoMedioPago,
                                                         IDDocumento = movCajaVale.IDDocumento,
                                                         IDFacturaMedioPago = null,
                                                         Monto = -movCajaVale.Monto,
                                                         Descripcion = "(Extorno) " + movCajaVale.Descripcion,
                                                         FechaHora = DateTime.Now,
                                                         IDTipoDocVale = movCajaVale.IDTipoDocVale,
                                                         NroComprobante = movCajaVale.NroComprobante
                                                     };
                    CreateMovimientoCaja(cajaMovRevertido);
                }
            }

            // Same steps as for the sold voucher; this reversal doesn't copy NroComprobante.
            if (facturaRemove.ValeAutoGenerado != null)
            {
                var movCajaVale = Context.EmptyMovimientoCajaSet.Where(x => x.IDDocumento == facturaRemove.ValeAutoGenerado.ID).SingleOrDefault();
                if (movCajaVale != null)
                {
                    movCajaVale.Descripcion += StringUtils.FormatString("(*{0})", facturaRemove.SerieYNroInterno);

                    var cajaMovRevertido = new MovimientoCaja()
                    {
                        IDTipoMovimientoCaja = movCajaVale.IDTipoMovimientoCaja,
                        IDCaja = movCajaVale.IDCaja,
                        IDMoneda = movCajaVale.IDMoneda,
                        IDTipoMedioPago = movCajaVale.IDTipoMedioPago,
                        IDDocumento = movCajaVale.IDDocumento,
                        IDFacturaMedioPago = null,
                        Monto = -movCajaVale.Monto,
                        Descripcion = "(Extorno) " + movCajaVale.Descripcion,
                        FechaHora = DateTime.Now,
                        IDTipoDocVale = movCajaVale.IDTipoDocVale
                    };
                    CreateMovimientoCaja(cajaMovRevertido);
                }
            }

            // Revertir los vales utilizados
            var valesUtilizados =
                Context.EmptyFacturaMedioPagoSet.Where(x => (x.IDFactura == factura.ID) && (x.TipoMedioPago.tMedioPago == (long)TipoMPago.Vale)).Select(x => x.Vale).ToList();

            // Vouchers that paid for this invoice become usable again once their use date and
            // payment-line link are cleared; StartTracking comes before the edits so ApplyChanges
            // records them.
            foreach (var vale in valesUtilizados)
            {
                vale.StartTracking();
                vale.FechaUso = null;
                vale.IDFacturaMedioPagoUso = null;
                Context.ApplyChanges(vale);
            }

            //se recalcula el saldo del cliente, sumando asumando el afectado al saldo en caso de que se haya pagado con una tarjeta de fidelizacion
            //cabe aclarar que en este punto no se puede recalcular el saldo desde la ctacte dado que se ha borrado la factura. Optamos por recalcular el saldo de manera tradicional

            var pagosFidelizacion = Context.EmptyFacturaMedioPagoSet.Where(x => x.IDFactura == factura.ID && x.TipoMedioPago.tMedioPago == (long)TipoMPago.TarjetaFidelizacion).Select(x => new { Monto = x.Monto, Fidelizacion = x.TarjetaFidFidelizacionCliente }).ToList();
            // Each loyalty-card payment amount goes back into the card's points: a payment of 150
            // adds 150 points.
            foreach (var disminucionFidelizacion in pagosFidelizacion)
            {
                disminucionFidelizacion.Fidelizacion.StartTracking();
                disminucionFidelizacion.Fidelizacion.Puntos += disminucionFidelizacion.Monto;
                Context.ApplyChanges(disminucionFidelizacion.Fidelizacion);
            }

            //(hago el ToList porque se modifica la lista durante el ciclo)
            foreach (var fcd in facturaRemove.FacturasContraDocumento.ToList())
            {
                // Documents that annulled this invoice lose their link to it; ToList keeps the
                // loop off the live collection, which changes while it runs.
                fcd.StartTracking();
                fcd.IDFacturaAnulacion = null;
                Context.ApplyChanges(fcd);
            }

            // The sold-voucher check runs after the earlier deletions and reversals are already
            // staged on Context, so throwing here leaves them pending there.
            if (facturaRemove.ValeVendido != null)
            {
                if (facturaRemove.ValeVendido.Utilizado)
                    throw new BusinessException(Messages.RollbackFactura_ValeVendidoUtilizado);

                // Deletes the sold voucher only once the check above has passed.
                Context.DeleteObject(facturaRemove.ValeVendido);
            }

            if (facturaRemove.ValeAutoGenerado != null)
            {
                if (facturaRemove.ValeAutoGenerado.Utilizado)
                    throw new BusinessException(Messages.RollbackFactura_ValeAutogeneradoUtilizado);
                Context.DeleteObject(facturaRemove.ValeAutoGenerado);
            }

            // Detaches the delivery notes from the invoice before it is deleted; the notes
            // themselves aren't deleted here.
            facturaRemove.Remitos.Clear();
            var idFacturaAnulacion = facturaRemove.IDFacturaAnulacion;
            // If this invoice annulled another one, that original invoice has its Extornada flag
            // cleared when it is still set.
            if (idFacturaAnulacion.HasValue)
            {
                var facturaOrig = Context.EmptyFacturaSet.Where(x => (x.IDDocumento == idFacturaAnulacion.Value) && (x.Extornada == true)).FirstOrDefault();
                if (facturaOrig != null)
                {
                    facturaOrig.Extornada = false;
                    Context.ApplyChanges(facturaOrig);
                }
            }

            // The invoice goes last, after every dependent record above has been deleted, reversed
            // or unlinked.
            Context.DeleteObject(facturaRemove);
        }

        /// <summary>
        /// Returns the counter-document type configured for the given document type; Single throws
        /// unless exactly one TipoDocumento has that ID.
        /// </summary>
        internal TipoDocumento GetTipoDocumentoContraDocumento(EntityID<TipoDocumento> tipoDoc)
        {
            if (tipoDoc == null)
                throw new ArgumentNullException("tipoDoc");
            var tipoDocCD = Context.EmptyTipoDocumentoSet.Include(x => x.TipoDocContraDoc).Single(x => x.IDTipoDocumento == tipoDoc.ID);
            return tipoDocCD.TipoDocContraDoc;
        }
    }
}
