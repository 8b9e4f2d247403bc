/*
 * Handles the stock, cash and change side of saving an invoice, plus checks on its taxes and on
 * enabled payment types. GenerateMovimientosStockFactura turns each invoice line into a stock
 * movement and hands the whole list to StockCommonMgr in one call.
 * GenerateMovimientosDeCajaFactura builds cash movements from the payments, and takes the local
 * and USD change amounts so that cash payments are reduced by the change given back.
 * GetReturnFactura works out that change by adding up every payment in the invoice currency and
 * comparing it with the VAT-inclusive total.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data.Objects;
using System.Data.Objects.DataClasses;

using MileLio.Entities;
using MileLio.Commons.Utils;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Exceptions;
using MileLio.Branch;
using MileLio.Common.BL;
using MileLio.Common.BL.ParamObjects;

namespace MileLio.Branch.BL
{
    public partial class FacturacionMgr : BranchBLManager
    {
        /// <summary>
        /// Returns true when some tax rate's lines add up to a negative VAT-inclusive amount. Lines
        /// are grouped by rate, exemption and unit price, and each group's quantity × price is
        /// grossed up by (1 + rate/100), or by 1 if exempt. The groups are then summed per rate.
        /// Example: rates 21 and 10.5, with the 21 lines netting qty -1 × 100 non-exempt: that
        /// gives -121, which rounds below zero, so the result is true.
        /// </summary>
        public static bool HayIvaNegativo (IFactura factura)
        {
            var impuestos = factura.LineasReales.Select(x => x.Impuesto).Distinct();
            // With a single distinct rate, the answer is false without computing. Empty lines give
            // zero rates, fall through to empty groups, and also return false.
            if (impuestos.Count() == 1)
            {
                return false;
            }

            var listaPreAgrupada = factura.LineasReales.GroupBy(x => new { x.Impuesto, x.EsExento, x.PrecioUnitario }).Select(y =>
                new
                {
                    Impuesto = y.Key.Impuesto,
                    Importe = (y.Key.EsExento ? new decimal(1) : (1 + y.Key.Impuesto / 100)) * y.Sum(x => x.Cantidad * x.PrecioUnitario)
                }).ToList();

            var agrupada = listaPreAgrupada.GroupBy(x => x.Impuesto).Select(g => new
            {
                Impuesto = g.Key,
                Importe = g.Sum(x => x.Importe)
            }).ToList();

            // Rounding to 2 decimals keeps a tiny negative remainder such as -0.001 from counting
            // as negative.
            var negativos = agrupada.Where(x => Math.Round(x.Importe, 2) < 0).ToList();
            if (negativos.Count == 0)
            {
                return false;
            }

            return true;
        }

        #region Movimientos de Stock

        /// <summary>
        /// Each line gets exactly one movement, and all of them are saved together by a single
        /// CreateMovimientosStock call. The movement type's .Value and the sales warehouse's
        /// default location throw if they are unset.
        /// </summary>
        void GenerateMovimientosStockFactura(Factura factura, TipoDocumento tipoDocFactura)
        {
            var stockMgr = new Common.BL.StockCommonMgr(Context, CallerUser, Sucursal.Empresa, Sucursal);

            List<MovimientoStock> movimientoStockInfo = new List<MovimientoStock>(factura.Lineas.Count);

            long tipoMovimientoStock;
            foreach (FacturaLinea linea in factura.Lineas)
            {
                // A return reverses the direction. A positive quantity brings stock in on a return
                // but takes it out on a sale. A negative quantity does the opposite, and the
                // stored quantity is always the absolute value.
                if(tipoDocFactura.EsDevolucion)  
                {
                    tipoMovimientoStock = linea.Cantidad > 0 ? tipoDocFactura.IDTipoMovimientoStockEntrada.Value : tipoDocFactura.IDTipoMovimientoStockSalida.Value;
                }
                else
                {
                    tipoMovimientoStock = linea.Cantidad > 0 ? tipoDocFactura.IDTipoMovimientoStockSalida.Value : tipoDocFactura.IDTipoMovimientoStockEntrada.Value;
                }
                MovimientoStock movimiento = new MovimientoStock
                {
                    Cantidad = Math.Abs(linea.Cantidad),
                    IDTipoMovimiento = tipoMovimientoStock,
                    IDSKUEmpresa = linea.IDSKUEmpresa,
                    Documento = factura,
                    Fecha = DateTime.Now,
                    IDUsrResponsable = CallerUser.ID,
                    IDUbicacion = Sucursal.DepositoVentas.IDUbicacionDefault.Value,
                    IDSucursal = factura.IDSucursal
                };
                movimientoStockInfo.Add(movimiento);
            }
            stockMgr.CreateMovimientosStock(movimientoStockInfo);
            return;
        }
        #endregion

        /// <summary>
        /// Metodo que genera los movimientos en caja, uno por cada pago, con minimo de un movimiento
        /// </summary>
        void GenerateMovimientosDeCajaFactura (Factura factura, TipoDocumento tipoDocFactura, Decimal vueltoMonedaLocal, Decimal vueltoMonedaUSD)
        {
            // Every movement below uses this type, so a missing one is treated as a programming
            // error before anything is built.
            if (!tipoDocFactura.IDTipoMovimientoCaja.HasValue)
            {
                throw new ErrorDeProgramacionException("TipoDocFactura.IDTipoMovimientoCaja.HasValue!!! en GenerateMovimientosDeCajaFactura ");
            }

            MovimientoCaja movCaja;
            // With no payments at all, one zero-amount cash movement is still recorded, in the
            // accumulating cash box and the invoice currency. This happens only if a cash payment
            // type exists; otherwise nothing is recorded.
            if (!factura.MediosPago.Any()) 
            {
                var tipoMedioPagoCC = Context.EmptyTipoMedioPagoSet.Where(x => x.tMedioPago == (long)TipoMPago.Efectivo).FirstOrDefault();
                if (tipoMedioPagoCC != null)
                {
                    movCaja = new MovimientoCaja {
                        IDTipoMovimientoCaja = tipoDocFactura.IDTipoMovimientoCaja.Value,
                        Descripcion = "",
                        IDCaja = Pos.IDCajaAcumula.Value,
                        IDMoneda = IDsHelper.ReferenceID(factura, x => x.Moneda),
                        Monto = 0,
                        IDTipoMedioPago = tipoMedioPagoCC.ID,
                        IDPlanPagos = null,
                        Documento = factura,
                        FechaHora = DateTime.Now,
                        IDTipoDocVale = null,
                        FacturaMedioPago= null
                    };

                    //AgregarMovimiento
                    CreateMovimientoCaja(movCaja, false);
                }

                return;
            }

            // This is the first cash payment type on the invoice. It is passed to the change
            // helper to decide which currency's change applies to each cash payment.
            TipoMedioPago tipoMedioPagoEfectivo = factura.MediosPago.Where(x => x.TipoMPago == TipoMPago.Efectivo).Select(x => x.TipoMedioPago).FirstOrDefault();

            // agrego movimientos de caja de efectivo
            factura.MediosPago.Where(x => x.TipoMPago == TipoMPago.Efectivo).ToList()
                                .ForEach(
                                    x => movCaja = new MovimientoCaja()
                                    {
                                        IDTipoMovimientoCaja = tipoDocFactura.IDTipoMovimientoCaja.Value,
                                        Descripcion = "",
                                        IDCaja = Pos.IDCajaDefault.Value,
                                        IDMoneda = x.IDMoneda.Value,
                                        // si el medio de pago es un efectivo le resto el vuelto al monto, ya que el vuelto es siempre en efectivo (TEC-367)
                                        Monto = x.Monto - FacturacionMgr.GetVueltoConMedioPagoEfectivo(x.IDMoneda.Value, vueltoMonedaLocal, vueltoMonedaUSD, tipoMedioPagoEfectivo),
                                        IDTipoMedioPago = x.IDTipoMedioPago.Value,
                                        IDPlanPagos = null,
                                        Documento = factura,
                                        FechaHora = DateTime.Now,
                                        IDTipoDocVale = null,
                                        FacturaMedioPago= x
                                    });

            // TEC-229
            // los MovimientosDeCaja se dan para todas las formas de pago excepto Efectivo 
            factura.MediosPago.Where(x => x.TipoMPago != TipoMPago.Efectivo && x.TipoMPago != TipoMPago.TarjetaFidelizacion).ToList()
                    .ForEach(
                        x => movCaja = new MovimientoCaja()
                                {
                                    IDTipoMovimientoCaja = tipoDocFactura.IDTipoMovimientoCaja.Value,
                                    Descripcion = "",
                                    IDCaja = Pos.IDCajaDefault.Value,
                                    IDMoneda = x.IDMoneda.Value,
                                    Monto = x.Monto,
                                    IDTipoMedioPago = x.IDTipoMedioPago.Value,
                                    IDPlanPagos = null,
                                    Documento = factura,
                                    FechaHora = DateTime.Now,
                                    IDTipoDocVale = null,
                                    FacturaMedioPago= x
                                });
        }
        
        /// <summary>
        /// Obtiene los datos asociados a retorno de la factura, cuando los pagos son superiores al total de la misma.
        /// </summary>
        internal ReturnFacturacion GetReturnFactura(Factura factura, TarjetaFidelizacion tarjetaFidelizacion, bool esDevolucion, bool esAnulacion)
        {
            // Stays null when payments fall short of the total, and the caller then receives null.
            ReturnFacturacion returnFacturacion = null;

            decimal totalEfectivoEnMonedaFactura = 0M;
            decimal totalPagosEnMonedaFactura = 0M;

            // Every payment is converted to the invoice currency. Cash is tallied separately
            // because only cash can be handed back as cash change.
            foreach (FacturaMedioPago fmp in factura.MediosPago)
            {
                EntityID<Moneda> eidFmpMoneda = new EntityID<Moneda>(fmp.IDMoneda.Value);
                // Single throws unless exactly one payment type matches the payment's ID.
                TipoMedioPago tipomp = Context.EmptyTipoMedioPagoSet.Single(x => x.IDTipoMedioPago == fmp.IDTipoMedioPago);
                if (tipomp.TipoMPago == TipoMPago.Efectivo)
                {
                    totalEfectivoEnMonedaFactura += new ProductoCommonMgr(Context, CallerUser, Empresa, Sucursal).ConvertPrecio(fmp.Monto, eidFmpMoneda, IDsHelper.GetReferenceEntityID(factura, x => x.Moneda));
                }

                if (tipomp.TipoMPago != TipoMPago.TarjetaFidelizacion)
                {
                    totalPagosEnMonedaFactura += new ProductoCommonMgr(Context, CallerUser, Empresa, Sucursal).ConvertPrecio(fmp.Monto, eidFmpMoneda, IDsHelper.GetReferenceEntityID(factura, x => x.Moneda));
                }
                else
                {
                    // A missing loyalty record ID becomes 0, which then has to match exactly one
                    // FidelizacionCliente or Single throws. The payment amount is in points and is
                    // converted to money with that card's rules.
                    long idTarjetaFid = fmp.TarjetaFidIDFidelizacionCliente ?? 0;
                    FidelizacionCliente fidelizacionCliente = Context.FidelizacionClienteSet.Single(x => x.IDFidelizacionCliente == idTarjetaFid);
                    totalPagosEnMonedaFactura += ConvertPuntosToMoneda(fmp.Monto, IDsHelper.GetReferenceEntityID(factura, x => x.Moneda), fidelizacionCliente.TarjetaFidelizacion, false);

                }
            }
            // Payment terms count toward the amount paid, but not toward the cash that can be
            // returned.
            foreach (FacturaTerminoPago ftp in factura.TerminosPago)
            {
                totalPagosEnMonedaFactura += new ProductoCommonMgr(Context, CallerUser, Empresa, Sucursal).ConvertPrecio(ftp.Monto, IDsHelper.GetReferenceEntityID(ftp, x => x.Moneda), IDsHelper.GetReferenceEntityID(factura, x => x.Moneda));
            }

            if (totalPagosEnMonedaFactura >= factura.TotalFinalIVAIncl)
            {
                decimal vueltoEnMonedaFactura = totalPagosEnMonedaFactura - factura.TotalFinalIVAIncl;

                // Change is paid in cash up to the cash received, and any excess becomes a
                // voucher. Example: total 100, cash 10 and card 120 give paid 130 and change 30,
                // split as 10 cash and 20 voucher. A voided invoice returns all the change as
                // cash.
                if (esAnulacion || (vueltoEnMonedaFactura <= totalEfectivoEnMonedaFactura))
                {
                    returnFacturacion = new ReturnFacturacion
                    {
                        VueltoEfectivoEnMonedaFactura = vueltoEnMonedaFactura
                    };
                }
                else
                {
                    returnFacturacion = new ReturnFacturacion
                    {
                        VueltoEfectivoEnMonedaFactura = totalEfectivoEnMonedaFactura,
                        VueltoValeEnMonedaFactura = vueltoEnMonedaFactura - totalEfectivoEnMonedaFactura,
                    };
                }
            }

            // Points are earned only on sales that produced a result and carry a loyalty card,
            // never on returns.
            if (returnFacturacion != null && !(esDevolucion))
            {
                if (tarjetaFidelizacion != null)
                {
                    returnFacturacion.TarjetaFidelizacion = tarjetaFidelizacion.Nombre;
                    decimal totalMedioPagosEnMonedaFacturaVale = totalPagosEnMonedaFactura;

                    // Points are based on the smaller of amount paid and invoice total. Example:
                    // paid 130 on a total of 100 earns points for 100.
                    if (totalPagosEnMonedaFactura > factura.TotalFinalIVAIncl)
                        totalMedioPagosEnMonedaFacturaVale = factura.TotalFinalIVAIncl;

                    // paso el importe a puntos de tarjeta
                    returnFacturacion.PuntosGenerados += ConvertMonedaToPuntos(totalMedioPagosEnMonedaFacturaVale, IDsHelper.GetReferenceEntityID(factura, x => x.Moneda), tarjetaFidelizacion, false);
                }
            }

            return returnFacturacion;
        }

        /// <summary>
        /// Obtiene el tipo de documento del vale generado a partir de la tipo de documento pasado
        /// </summary>
        /// <param name="tipoDoc">el tipo de documento</param>
        /// <returns>el type de documento del vale</returns>
        internal TipoDocumento GetTipoDocumentoValeAutoGenerado(TipoDocumento tipoDoc)
        {
            if (tipoDoc == null)
                throw new ArgumentNullException("tipoDoc");

            // Loads the related vale document type from the store when it has not been loaded yet,
            // so the result reflects the database even for a detached or partly loaded tipoDoc.
            Context.LoadPropertiesIfNull(tipoDoc, x => x.TipoDocGeneracionVale);

            return tipoDoc.TipoDocGeneracionVale;
        }
        
        /// <summary>
        /// Returns false as soon as one enabled payment type for the branch has no company entry
        /// for the current Empresa. If the branch has no enabled types, it returns true.
        /// </summary>
        internal bool CheckMediosPagoHabilitadosForFacturacion()
        {
            var mediosPago = GetTiposMedioPagoSucursalHabilitados();

            foreach (var mp in mediosPago)
            {
                if (!mp.TiposMediosPagoEmpresa.Any(x => x.IDEmpresa == Empresa.ID))
                {
                    return false;
                }
            }

            return true;
        }

        internal List<TipoMedioPago> GetTiposMedioPagoSucursalHabilitados()
        {
            // Eager-loads each enabled type's company entries so the check above can read them.
            // First throws if the current branch ID is not found.
            var sucursal = Context.EmptySucursalSet.Include(x => x.TiposMediosPagoHabilitados[0].TiposMediosPagoEmpresa).Where(x => x.IDSucursal == Sucursal.ID).First();
            return sucursal.TiposMediosPagoHabilitados.ToList();
        }
    }
}
