/*
 * Annuls a printed invoice by marking it reversed and building a credit-note invoice that mirrors
 * it, with no card fee charged. It checks the open cash session, the POS and the invoice state in
 * that order and stops at the first failure. It then clones header, promotions, lines and payment
 * methods onto a new Factura and cancels unused vouchers tied to the invoice. It also restores
 * employee monthly limits and frees vouchers used as payment. Every change is staged on the shared
 * Context through ApplyChanges, and the credit note is handed to CreateFacturaRetail or
 * CreateFacturaMayorista. Loyalty points are reversed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Common.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using MileLio.Entities;
using MileLio.Commons.Properties;
using System.Data;
using DevExpress.XtraReports.UI;

namespace MileLio.Branch.BL {
    public partial class FacturacionMgr : BranchBLManager {

        /// <summary>
        /// Anula una Factura generando su nota de credito - no cobra ningun arancel de tarjeta de credito
        /// </summary>
        /// <param name="facturaID"></param>
        /// <param name="obs"> Observaciones de la factura de anulacion. </param>
        /// <param name="serieDocumentoExtorno">Serie de la factura de anulacion; solo se usa si el tipoDoc de la factura de anulacion es manual.</param>
        /// <param name="numeroDocumentomExtorno"> Numero de la factura de anulacion; solo se usa si el tipoDoc de la factura de anulacion es manual. </param>
        /// <returns></returns>
        internal Factura AnularFactura(EntityID<Factura> facturaID, string obs, string serieDocumentoExtorno, long numeroDocumentomExtorno) {

            #region validaciones
            //1. Chequear si hay algun POS que use la caja que se uso en la factura a anular q siga abierta
            if (null == facturaID) throw new ArgumentNullException("facturaID");
            // Runs before any invoice data is read, so a closed register rejects the request with
            // a critical error without touching the Context.
            if (!IsCajaDelPOSAbierta()) {
                throw new BusinessException(ExceptionsMsgs.AnulacionFactura_CajaCerrada, ExceptionType.Critical_Error);
            }
            // FirstOrDefault yields null both when no POS row matches the logged-in Pos.ID and
            // when its IDCajaAcumula column is null, and both cases are rejected below.
            long? cajaCobrosPreguntar = Context.EmptyPOSSet.Where(x => x.IDPOS == Pos.ID).Select(x => x.IDCajaAcumula).FirstOrDefault();
            if (!cajaCobrosPreguntar.HasValue) {
                throw new BusinessException(ExceptionsMsgs.AnulacionFactura_PosSinCaja, ExceptionType.Critical_Error);
            }
            // Item1 is the current opening record, which later becomes the credit note's
            // IDArqueoApertura. Item2 is its timestamp, which decides below whether the invoice
            // belongs to the open session.
            Tuple<EntityID<ArqueoCaja>, DateTime> arqueoAnterior = GetAperturaCajaActual();
            if (arqueoAnterior == null) {
                throw new BusinessException(ExceptionsMsgs.AnulacionFactura_CajaCerrada, ExceptionType.Information);
            }
            #region chequeos previos
            // Single throws if no invoice has this id. The includes load exactly the relations
            // read by the checks below and by the copy that follows.
            Factura factura = Context.EmptyFacturaSet
                .Include(x => x.Cliente).Include(x => x.TipoDocumento)
                .Include(x => x.PromocionesAplicadas).Include(x => x.ValeAutoGenerado)
                .Include(x => x.ValeVendido)
                .Single(x => x.IDDocumento == facturaID.ID);
            // Only the POS that issued the invoice may annul it, even if another POS shares the
            // same cash box.
            if (factura.IDPOS != Pos.ID) {
                throw new BusinessException(StringUtils.FormatString(ExceptionsMsgs.AnulacionFactura_PosFacturaNoCorrespondeALogueado, facturaID.ID), ExceptionType.Critical_Error);
            }

            // Invoices from an earlier, already closed session are refused. Example: with the
            // session opened at 09:00, an invoice dated 08:30 is rejected and one dated 10:15
            // passes; an equal timestamp also passes because the comparison is strict.
            if (arqueoAnterior.Item2 > factura.FechaDocumento) {
                throw new BusinessException(StringUtils.FormatString(ExceptionsMsgs.AnulacionFactura_CajaFacturaYaCerrada, facturaID.ID), ExceptionType.Critical_Error);
            }
            // Extornada is set to true further down, so this check stops a second annulment of the
            // same invoice.
            if (factura.Extornada) {
                throw new BusinessException(StringUtils.FormatString(ExceptionsMsgs.AnulacionFactura_FacturaYaAnulada, facturaID.ID), ExceptionType.Critical_Error);
            }
            // The document type itself must allow cancellation, and its Nombre is shown in the
            // message.
            if (!factura.TipoDocumento.AdmiteCancelacion) {
                throw new BusinessException(StringUtils.FormatString(ExceptionsMsgs.AnulacionFactura_TipoDocNoAdmiteCancelacion, factura.TipoDocumento.Nombre), ExceptionType.Critical_Error);
            }
            // Suspended and unprinted (temporary) invoices are rejected at Information level
            // rather than as critical errors.
            if (factura.Suspendida) {
                throw new BusinessException(Messages.FacturaSelecion_TipoContrDoc_TIpoFacturaSuspendida, ExceptionType.Information);
            }
            if (!factura.FechaImpresion.HasValue) {
                throw new BusinessException(Messages.FacturaSelecion_TipoContrDoc_TipoFacturaTemporal, ExceptionType.Information);
            }
            // A generated or sold voucher that has already been used blocks the annulment. Only
            // unused vouchers reach the cancellation steps further down.
            if (factura.ValeAutoGenerado != null && factura.ValeAutoGenerado.FechaUso.HasValue) {
                throw new BusinessException(StringUtils.FormatString(Messages.AnularFactura_TieneValeAutogeneradoYaUsado, factura.ID, factura.ValeAutoGenerado.FechaUso.Value), ExceptionType.Information);
            }
            if (factura.ValeVendido != null && factura.ValeVendido.FechaUso.HasValue) {
                throw new BusinessException(StringUtils.FormatString(Messages.AnularFactura_TieneValeVendidoYaUsado, factura.ID, factura.ValeVendido.FechaUso.Value), ExceptionType.Information);
            }
            #endregion
            #endregion



            //Extornar la factura
            factura.StartTracking();
            // The original is marked reversed and staged first. It is saved together with the
            // credit note rather than on its own.
            factura.Extornada = true;
            this.Context.ApplyChanges(factura);

            //Create la FacturaNotaCredito q la relacione con la primera
            TipoDocumento tipoDocFactura = GetTipoDocumentoContraDocumento(factura.GetReferenceEntityID<TipoDocumento>(x => x.TipoDocumento));
            // Header amounts are copied unchanged, not negated. The link back to the original is
            // kept in IDFacturaAnulacion plus its internal serie and number. The date is taken as
            // now, and Suspendida is always false here because suspended invoices were rejected
            // above.
            Factura facturaNotaCredito = new Factura {
                IDArqueoApertura = arqueoAnterior.Item1.ID,
                Descuento = factura.Descuento,
                EmpresaCliente = factura.EmpresaCliente,
                FechaDocumento = Common.BL.CommonFacade.FechaActual(),
                FechaVencimiento = factura.FechaVencimiento,
                Direccion = factura.Direccion,
                IDCajero = factura.IDCajero,
                IDCliente = factura.IDCliente,
                IDEmpresa = factura.IDEmpresa,
                IDFidelizacionCliente = factura.IDFidelizacionCliente,
                IDImpuestoIVA = factura.IDImpuestoIVA,
                IDListaPrecio = factura.IDListaPrecio,
                IDMoneda = factura.IDMoneda,
                IDPedido = factura.IDPedido,
                IDPOS = factura.IDPOS,
                IDSucursal = factura.IDSucursal,
                IDTipoDocumento = tipoDocFactura.ID,
                IDVendedor = factura.IDVendedor,
                IngresoManual = false,
                Mensaje = factura.Mensaje,
                Monto = factura.Monto,
                NumRegImpositivo = factura.NumRegImpositivo,
                Observaciones = obs,
                Recargo = factura.Recargo,
                Redondeo = factura.Redondeo,
                Suspendida = factura.Suspendida,
                TipoFactura = factura.TipoFactura,
                TotalDescuentos = factura.TotalDescuentos,
                TotalDescuentosSinIVA = factura.TotalDescuentosSinIVA,
                TotalFinalIVAIncl = factura.TotalFinalIVAIncl,
                TotalImpuestos = factura.TotalImpuestos,
                ValeAutoGenerado = factura.ValeAutoGenerado,
                ValeVendido = factura.ValeVendido,
                IDFacturaAnulacion = factura.ID,
                SerieFacturaAnulacion = factura.SerieInterna,
                NumeroFacturaAnulacion = factura.NumeroInterno,
                DescuentoPromoReglas = factura.DescuentoPromoReglas,
                DescuentoTotalPorcentaje = factura.DescuentoTotalPorcentaje,
                DescuentoTotalPromoFinancierasIVAInc = factura.DescuentoTotalPromoFinancierasIVAInc,
                DescuentoTotalPromoReglasIVAInc = factura.DescuentoTotalPromoReglasIVAInc,
                DescuentoTotalPromoReglasSinIVA = factura.DescuentoTotalPromoReglasSinIVA,
                DescuentoTotalUsuarioSinIVA = factura.DescuentoTotalUsuarioSinIVA
            };
            // Header promotions are cloned into new PromocionAplicada rows, so the original
            // invoice keeps its own rows untouched.
            foreach (PromocionAplicada promoAplicada in factura.PromocionesAplicadas) {
                PromocionAplicada pa = new PromocionAplicada() {
                    DescuentoAplicado = promoAplicada.DescuentoAplicado,
                    FactorPuntosGenerados = promoAplicada.FactorPuntosGenerados,
                    IDPromocion = promoAplicada.IDPromocion,
                    IDPromocionesGrupo = promoAplicada.IDPromocionesGrupo
                };
                Context.ApplyChanges(pa);
                facturaNotaCredito.PromocionesAplicadas.Add(pa);
            }

            //Actualizar el Vale autogenerado y/o Vendido
            if (factura.ValeVendido != null) {
                if (factura.ValeVendido.FechaUso.HasValue) {
                    throw new BusinessException(StringUtils.FormatString(ExceptionsMsgs.AnulacionFactura_FacturaValeUsado, factura.ValeVendido.FechaUso), ExceptionType.Critical_Error);
                }
                Context.LoadPropertiesIfNull(factura.ValeVendido, x => x.TipoDocumento, x => x.ImpuestoIVA, x => x.Cliente, x => x.Moneda);
                factura.ValeVendido.StartTracking();
                factura.ValeVendido.FechaCancelacion = MileLio.Common.BL.CommonFacade.FechaActual();
                factura.ValeVendido.ComentariosCancelacion = Messages.AnulacionFactura_CancelacionValeVendido_ComentarioConcelacion;
                Context.ApplyChanges(factura.ValeVendido);
            }
            if (factura.ValeAutoGenerado != null) {
                if (factura.ValeAutoGenerado.FechaUso.HasValue) {
                    throw new BusinessException(StringUtils.FormatString(ExceptionsMsgs.AnulacionFactura_FacturaValeUsado, factura.ValeAutoGenerado.FechaUso), ExceptionType.Critical_Error);
                }
                Context.LoadPropertiesIfNull(factura.ValeAutoGenerado, x => x.TipoDocumento, x => x.ImpuestoIVA, x => x.Cliente, x => x.Moneda);
                factura.ValeAutoGenerado.StartTracking();
                factura.ValeAutoGenerado.FechaCancelacion = MileLio.Common.BL.CommonFacade.FechaActual();
                factura.ValeAutoGenerado.ComentariosCancelacion = Messages.AnulacionFactura_CancelacionValeAutoGenerado_ComentarioConcelacion;
                Context.ApplyChanges(factura.ValeAutoGenerado);
            }
            //Creamos las lineas de la fact de anulacion
            Context.LoadPropertiesIfNull(factura, x => x.Lineas[0].PromocionesAplicadas);
            // For an employee client, monthly allowances are given back only where a limit is set.
            // Example: with LimiteMesUnidades 10, UnidadesRestantesMes 3 and TotalArticulos 4, the
            // remaining units become 7.
            if (factura.Cliente is Empleado) {
                Empleado empAct = factura.Cliente as Empleado;
                if (empAct.LimiteMesUnidades > 0) empAct.UnidadesRestantesMes += factura.TotalArticulos;
                // The returned amount is converted from the invoice currency to the company
                // currency before being added to MontoRestanteMes.
                if (empAct.LimiteMesMonto > 0) empAct.MontoRestanteMes += new ProductoCommonMgr(Context, CallerUser, Empresa, Sucursal).ConvertPrecio(factura.TotalFinalIVAIncl, factura.GetReferenceEntityID<Moneda>(x => x.Moneda), Empresa.Moneda.GetEntityID());
                Context.ApplyChanges(empAct);
            }
            // Each line is cloned with its quantities and totals unchanged, and its promotions are
            // cloned the same way as the header ones.
            foreach (FacturaLinea faclinActual in factura.Lineas) {
                FacturaLinea faclin = new FacturaLinea {
                    Cantidad = faclinActual.Cantidad,
                    Comentario = faclinActual.Comentario,
                    Descuento = faclinActual.Descuento,
                    EsSaldo = faclinActual.EsSaldo,
                    IDSKUEmpresa = faclinActual.IDSKUEmpresa,
                    IDUnidadVenta = faclinActual.IDUnidadVenta,
                    Impuesto = faclinActual.Impuesto,
                    IDImpuestoIVA = faclinActual.IDImpuestoIVA,
                    PrecioManual = faclinActual.PrecioManual,
                    PrecioUnitario = faclinActual.PrecioUnitario,
                    TextoLinea = faclinActual.TextoLinea,
                    TotalLinea = faclinActual.TotalLinea,
                    DescuentoPromoReglas = faclinActual.DescuentoPromoReglas,
                    FactorPuntosGeneradosPromociones = faclinActual.FactorPuntosGeneradosPromociones,
                    PrecioUnitarioLista = faclinActual.PrecioUnitarioLista
                };
                Context.ApplyChanges(faclin);
                foreach (PromocionAplicada promoAplicada in faclinActual.PromocionesAplicadas) {
                    PromocionAplicada pa = new PromocionAplicada() {
                        DescuentoAplicado = promoAplicada.DescuentoAplicado,
                        FactorPuntosGenerados = promoAplicada.FactorPuntosGenerados,
                        IDPromocion = promoAplicada.IDPromocion,
                        IDPromocionesGrupo = promoAplicada.IDPromocionesGrupo
                    };
                    Context.ApplyChanges(pa);
                    faclin.PromocionesAplicadas.Add(pa);
                }
                facturaNotaCredito.Lineas.Add(faclin);
            }

            //Creamos los MedioPago
            List<FacturaMedioPago> mediosPagoAnterior = Context.EmptyFacturaMedioPagoSet.Include(x => x.TipoMedioPago).Where(x => x.IDFactura == facturaID.ID).ToList();
            foreach (FacturaMedioPago fmp in mediosPagoAnterior) {
                // Only currency, rate, amount and type are common to all payment kinds. The switch
                // adds the fields specific to each kind.
                FacturaMedioPago fmpNuevo = new FacturaMedioPago {
                    IDCotizacion = fmp.IDCotizacion,
                    IDMoneda = fmp.IDMoneda,
                    Monto = fmp.Monto,
                    TipoMedioPago = fmp.TipoMedioPago,
                };

                // A payment type not listed here keeps only the common fields and gets no
                // Descripcion.
                switch (fmp.TipoMPago) {
                    case TipoMPago.Efectivo:
                        fmpNuevo.EfectivoComentarios = fmp.EfectivoComentarios;
                        // For cash, the description is replaced by the prefix. For the other types
                        // the prefix is appended with " | " after the original text.
                        fmpNuevo.Descripcion = Messages.AnulacionFactura_MedioPago_DescripcionPrefijo;
                        break;
                    case TipoMPago.Cheque:
                        fmpNuevo.Descripcion = fmp.Descripcion + " | " + Messages.AnulacionFactura_MedioPago_DescripcionPrefijo;
                        fmpNuevo.ChequeFecha = fmp.ChequeFecha;
                        fmpNuevo.ChequeIDBanco = fmp.ChequeIDBanco;
                        fmpNuevo.ChequeNumero = fmp.ChequeNumero;
                        fmpNuevo.ChequeSerie = fmp.ChequeSerie;
                        fmpNuevo.ChequeTitular = fmp.ChequeTitular;
                        break;
                    case TipoMPago.External:
                        fmpNuevo.ExternoComentarios = fmp.ExternoComentarios;
                        fmpNuevo.Descripcion = fmp.Descripcion + " | " + Messages.AnulacionFactura_MedioPago_DescripcionPrefijo;
                        fmpNuevo.ExternoNumero = fmp.ExternoNumero;
                        fmpNuevo.ExternoVencimiento = fmp.ExternoVencimiento;
                        break;
                    case TipoMPago.TarjetaCredito:
                        // The plan, the plan's interest tax, the financial promotion and the bank
                        // are loaded before their references are copied to the new row.
                        Context.LoadPropertiesIfNull(fmp, x => x.TarjetaCreditoPlanPagos);
                        Context.LoadPropertiesIfNull(fmp, x => x.TarjetaCreditoPlanPagos.ImpuestoIvaInteres);
                        Context.LoadPropertiesIfNull(fmp, x => x.TarjetaCredtioPromocionFinanciera);
                        Context.LoadPropertiesIfNull(fmp, x => x.TarjetaCreditoBanco);

                        fmpNuevo.Descripcion = fmp.Descripcion + " | " + Messages.AnulacionFactura_MedioPago_DescripcionPrefijo;
                        fmpNuevo.TarjetaCreditoPlanPagos = fmp.TarjetaCreditoPlanPagos;
                        fmpNuevo.TarjetaCredtioPromocionFinanciera = fmp.TarjetaCredtioPromocionFinanciera;
                        fmpNuevo.TarjetaCreditoBanco = fmp.TarjetaCreditoBanco;

                        fmpNuevo.TarjetaCreditoAutorizacion = fmp.TarjetaCreditoAutorizacion;
                        fmpNuevo.TarjetaCreditoAutorizacionExterna = fmp.TarjetaCreditoAutorizacionExterna;
                        fmpNuevo.TarjetaCreditoLecturaManual = fmp.TarjetaCreditoLecturaManual;
                        fmpNuevo.TarjetaCreditoAutorizacionManual = fmp.TarjetaCreditoAutorizacionManual;
                        fmpNuevo.TarjetaCreditoVencimiento = fmp.TarjetaCreditoVencimiento;
                        fmpNuevo.TarjetaCreditoTipoTarjeta = fmp.TarjetaCreditoTipoTarjeta;
                        // The refund flag comes from the counter-document type rather than from
                        // the original payment.
                        fmpNuevo.TarjetaCreditoEsDevolucion = tipoDocFactura.EsDevolucion;
                        fmpNuevo.TarjetaCreditoIDTerminal = fmp.TarjetaCreditoIDTerminal;
                        fmpNuevo.TarjetaCreditoFechaCobro = fmp.TarjetaCreditoFechaCobro;
                        fmpNuevo.TarjetaCreditoNumero = fmp.TarjetaCreditoNumero;
                        fmpNuevo.TarjetaCreditoBIN = fmp.TarjetaCreditoBIN;
                        fmpNuevo.TarjetaCreditoMontoInteres = fmp.TarjetaCreditoMontoInteres;
                        fmpNuevo.TarjetaCreditoMontoArancel = fmp.TarjetaCreditoMontoArancel;
                        fmpNuevo.TarjetaCreditoMontoAbsInteresBanco = fmp.TarjetaCreditoMontoAbsInteresBanco;
                        fmpNuevo.TarjetaCreditoMontoAbsInteresEmpresa = fmp.TarjetaCreditoMontoAbsInteresEmpresa;
                        fmpNuevo.TarjetaCreditoLote = fmp.TarjetaCreditoLote;
                        fmpNuevo.TarjetaCreditoTitular = fmp.TarjetaCreditoTitular;
                        fmpNuevo.TarjetaCreditoDocIdentidad = fmp.TarjetaCreditoDocIdentidad;
                        fmpNuevo.TarjetaCreditoNroTicket = fmp.TarjetaCreditoNroTicket;
                        fmpNuevo.TarjetaCreditoFechaDevuelto = fmp.TarjetaCreditoFechaDevuelto;
                        fmpNuevo.TarjetaCreditoCodComercio = fmp.TarjetaCreditoCodComercio;
                        fmpNuevo.TarjetaCreditoMontoDtoFactura = fmp.TarjetaCreditoMontoDtoFactura;
                        break;
                    case TipoMPago.TarjetaFidelizacion:
                        fmpNuevo.Descripcion = fmp.Descripcion + " | " + Messages.AnulacionFactura_MedioPago_DescripcionPrefijo;
                        fmpNuevo.TarjetaFidIDFidelizacionCliente = fmp.TarjetaFidIDFidelizacionCliente;
                        break;
                    case TipoMPago.Vale:
                        // Loads the voucher's document type and tax before the voucher object is
                        // attached as ValeTemp.
                        Context.LoadPropertiesIfNull(fmp, x => x.Vale.TipoDocumento, x => x.Vale.ImpuestoIVA);
                        fmpNuevo.Descripcion = fmp.Descripcion + " | " + Messages.AnulacionFactura_MedioPago_DescripcionPrefijo;

                        fmpNuevo.IsValeViaConsulta = fmp.IsValeViaConsulta;
                        fmpNuevo.ValeIDDocumento = fmp.ValeIDDocumento;
                        fmpNuevo.ValeTemp = fmp.Vale;

                        // The voucher that paid the original invoice is made usable again by
                        // clearing its use date and the payment row that consumed it.
                        Vale vale = Context.EmptyValeSet.Single(x => x.IDDocumento == fmp.ValeIDDocumento);//el Single arroja error si devuelve mas de 1 o 0 registros
                        vale.StartTracking();
                        vale.FechaUso = null;
                        vale.IDFacturaMedioPagoUso = null;
                        Context.ApplyChanges(vale);//No es necesario llamar a Save ya que luego se guarda la factura
                        break;
                }
                facturaNotaCredito.MediosPago.Add(fmpNuevo);
            }//foreach (FacturaMedioPago fmp in mediosPagoAnterior)
            // Serie and number supplied by the caller are used only for a manual counter-document
            // type. Otherwise both parameters are ignored.
            if (tipoDocFactura.Manual) {//Los documentos manuales no generan numeracion el numero continuo lo generamos nosotros.
                facturaNotaCredito.SerieInterna = serieDocumentoExtorno;
                facturaNotaCredito.NumeroInterno = numeroDocumentomExtorno;
            }

            // Dispatch depends on TipoFactura copied from the original. The retail path also
            // receives the counter-document's Manual flag.
            if (facturaNotaCredito.TipoFactura == TipoFactura.Retail) {
                CreateFacturaRetail(facturaNotaCredito, null, null, 0, 0, tipoDocFactura.Manual, true);
            } else {
                CreateFacturaMayorista(facturaNotaCredito, null, true);
            }

            //REVERSAR PUNTOS DE FIDELIZACION
            if (factura.IDFidelizacionCliente.HasValue) {
                // First throws if the loyalty record is missing. The card is included because
                // ConvertMonedaToPuntos needs it.
                FidelizacionCliente fidel = Context.EmptyFidelizacionClienteSet.Include(x => x.TarjetaFidelizacion).Where(x => x.IDFidelizacionCliente == factura.IDFidelizacionCliente.Value).First();
                fidel.StartTracking();
                // Points are subtracted per original payment, skipping loyalty-card and voucher
                // payments. Example: with 100 paid in cash and 50 by voucher, only the 100 is
                // converted to points and removed.
                foreach (FacturaMedioPago fmp in mediosPagoAnterior) {//los mp de la autentica factura
                    //ref 1: En el caso de que el mp sea TarjFidelizacion no le restamos sus puntos de FID ya que se le estn dando por no comprar intencionalmente.
                    if (fmp.TipoMPago != TipoMPago.TarjetaFidelizacion && fmp.TipoMPago != TipoMPago.Vale) fidel.Puntos -= ConvertMonedaToPuntos(fmp.Monto, fmp.GetReferenceEntityID<Moneda>(x => x.Moneda), fidel.TarjetaFidelizacion);
                }
                // Staged like the other changes, so points may go below their earlier balance if
                // they were already spent; no floor is applied here.
                Context.ApplyChanges(fidel);
            }
            //FIN REVERSA

            Context.ApplyChanges(facturaNotaCredito);
            // The credit note is returned after being staged, so the caller can print it or read
            // the number assigned to it.
            return facturaNotaCredito;
        }
    }
}
