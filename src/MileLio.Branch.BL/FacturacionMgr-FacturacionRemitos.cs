/*
 * Turns a delivery note (Remito) into a sales invoice and prints exchange tickets and card
 * vouchers. It also sums cheque and retention payments, changes the date of manual invoices and
 * checks for temporary invoices. FacturarRemito checks its inputs and loads the remito with its
 * client, order and lines. It then works out the payment term, seller, exchange rate and current
 * cash opening, and builds a Factura whose lines are priced from the chosen price list. It totals
 * the invoice, attaches one payment term for the full amount, and then either creates or suspends
 * the invoice before linking it to the remito. Every method shares the partial class's Context,
 * CallerUser, Empresa, Sucursal and Pos, and records its changes through Context.ApplyChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MileLio.Entities;
using MileLio.Commons.Utils;
using System.Data.Objects;
using MileLio.Commons.Interfaces;
using MileLio.Common.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;

namespace MileLio.Branch.BL
{
    public partial class FacturacionMgr
    {
        #region FacturarRemito

        internal Factura FacturarRemito(EntityID<Remito> remitoID, EntityID<TipoDocumento> tipoDocFacturaID
            , EntityID<Moneda> monedaID, EntityID<ListaPrecio> listaPreciosID, EntityID<TerminoPago> terminoPago
            , bool dejarFacturaSuspendida, string descripcionTermiosPagos)
        {
            // Only these four IDs are required. terminoPago may be null and is resolved from
            // defaults further down, and a null payment description becomes an empty string.
            if (remitoID == null) throw new ArgumentNullException("remito");
            if (tipoDocFacturaID == null) throw new ArgumentNullException("tipoDocFactura");
            if (monedaID == null) throw new ArgumentNullException("moneda");
            if (listaPreciosID == null) throw new ArgumentNullException("listaPrecios");

            var confMgr = new ConfiguracionCommonMgr(Context, CallerUser, Empresa, Sucursal);

            // The TXT_LIN_FACTURA parameter is the template that CreateTextoLineaFactura uses for
            // every invoice line, so a branch without it cannot invoice at all.
            var parametro = confMgr.GetValorParametro(Sucursal, ParametrosCodes.TXT_LIN_FACTURA);
            if (parametro == null) throw new BusinessException(ExceptionsMsgs.TXT_LIN_FACTURA_NotDefinedException, MileLio.Commons.Exceptions.ExceptionType.NOTIFICATION);
            string txtLineaFactura = parametro.GetString();

            // The document type is only needed later, when the invoice is left suspended and
            // handed to SuspenderFactura.
            TipoDocumento tipoDoc = Context.EmptyTipoDocumentoSet.SingleOrDefault(x => x.IDTipoDocumento == tipoDocFacturaID.ID);
            if (tipoDoc == null) throw new EntityNotFoundException(typeof(TipoDocumento), tipoDocFacturaID.ID);

            // One query loads what the rest of the method reads: the client category for the
            // discount, the order's wholesale seller down to User for the seller ID, Empresa for
            // the default payment term, and the lines.
            Remito remito = Context.EmptyRemitoSet
                .Include(x => x.Cliente.CategoriaCliente)
                .Include(x => x.Pedido.VendedorMayorista.Empleado.User)
                .Include(x => x.Empresa)
                .Include(x => x.Lineas)
                .SingleOrDefault(x => x.IDDocumento == remitoID.ID);

            if (remito == null) throw new EntityNotFoundException(typeof(Remito), remitoID.ID);

            // A remito can be invoiced only once. A non-null IDFactura means an invoice is already
            // linked.
            if (remito.IDFactura != null)
            {
                throw new BusinessException(StringUtils.FormatString(Messages.FacturarRemito_RemitoYaFacturado, remito.SerieYNroInterno),
                    MileLio.Commons.Exceptions.ExceptionType.NOTIFICATION);
            }

            // A remito with no client is allowed. In that case the client fields on the invoice
            // stay null and the discount is 0.
            if (remito.Cliente != null && remito.Cliente.Suspendido)
            {
                throw new BusinessException(StringUtils.FormatString(Messages.FacturarRemito_ClienteSuspendido, remito.SerieYNroInterno, remito.Cliente.FullNombre),
                    MileLio.Commons.Exceptions.ExceptionType.NOTIFICATION);
            }

            //Seteo el Termino de Pago convenido, o si no fue seteado, uso el definido por defecto
            if (terminoPago == null)
            {
                // Fallback order is the argument first, then the wholesale client's default, then
                // the company's default. For example, if the caller passes null, the client has no
                // default and the company default is term 3, the invoice uses term 3.
                if (remito.ClienteMayorista != null)
                    terminoPago = remito.ClienteMayorista.GetReferenceEntityID(x => x.TerminoPagoDefault);
                if (terminoPago == null)
                    terminoPago = remito.Empresa.GetReferenceEntityID(x => x.TerminoPagoDefault);
            }

            // This point is reached only when the argument and both defaults are empty.
            if (terminoPago == null)
                throw new BusinessException(Messages.FacturacionRemitos_ClienteOEmpresaSinTerminoPagoDef);

            // Loads the seller user and the SKU graph of each line (barcodes, product tax,
            // product, quality, size, values) when missing. Line building reads the tax rate from
            // this graph.
            Context.LoadPropertiesIfNull(remito.ClienteMayorista, x => x.Vendedor.User);
            Context.LoadCollectionPropertiesIfNull(remito.Lineas, x => x.SKUEmpresa.CodigosBarras, x => x.SKUEmpresa.ProductoEmpresa.Impuesto,
                x => x.SKUEmpresa.SKU.Producto, x => x.SKUEmpresa.Calidad, x => x.SKUEmpresa.SKU.Talle, x => x.SKUEmpresa.SKU.Valores);
            // Tracking starts before remito.Factura is assigned, so that ApplyChanges at the end
            // records the new link.
            remito.StartTracking();

            // Seller precedence is the order's wholesale seller, then the client's seller, then
            // the calling user. For example, a remito without an order whose client has a seller
            // gets that seller's user ID.
            long vendedorID = 0;
            if (remito.Pedido != null && remito.Pedido.VendedorMayorista != null)
                vendedorID = remito.Pedido.VendedorMayorista.Empleado.User.ID;
            else if (remito.ClienteMayorista != null && remito.ClienteMayorista.Vendedor != null)
                vendedorID = remito.ClienteMayorista.Vendedor.User.ID;
            else
                vendedorID = CallerUser.ID;

            // Looks up today's exchange rate for the chosen currency. When no rate is found,
            // ValorCotizacion falls back to 1. Otherwise the buy rate (Compra) is used.
            MonedaCotizacion cotizacionMoneda = new FacturacionCommonMgr(Context, CallerUser, Empresa, Sucursal)
                                .GetCotizacionMoneda(Sucursal.GetEntityID(), monedaID, CommonFacade.FechaActual());

            // Item1 is the current cash register opening, which the new invoice is attached to.
            Tuple<EntityID<ArqueoCaja>, DateTime> aperturaActual = GetAperturaCajaActual();


            Factura factura = new Factura()
            {
                IDArqueoApertura = aperturaActual.Item1.ID,
                TipoFactura = TipoFactura.VENTA,
                IDEmpresa = Empresa.ID,
                IDSucursal = Sucursal.ID,
                IDPOS = Pos.ID,
                IDTipoDocumento = tipoDocFacturaID.ID,
                IDListaPrecio = listaPreciosID.ID,
                IDMoneda = monedaID.ID,
                IDImpuestoIVA = Empresa.IDImpuestoIVA,
                IDCliente = remito.IDCliente,
                IDFidelizacionCliente = null,
                EmpresaCliente = remito.Cliente != null ? remito.Cliente.EmpresaCliente : null,
                NumRegImpositivo = remito.Cliente != null ? remito.Cliente.NumeroRegistroImpositivo : null,
                IDPedido = remito.IDPedido,
                IDCajero = CallerUser.ID,
                IDVendedor = vendedorID,
                EnvioVenta = null,
                FechaDocumento = CommonFacade.FechaActual(),
                Mensaje = Sucursal.MensajeImpresion,
                Observaciones = "Remito " + remito.SerieYNroInterno +
                    (!StringUtils.IsNullOrWhiteSpace(remito.Descripcion) ? ": " + remito.Descripcion : ""),
                ValorCotizacion = cotizacionMoneda != null ? cotizacionMoneda.Compra : 1,
                Descuento = remito.Cliente != null ? new ClienteCommonMgr(Context, CallerUser, Empresa, Sucursal)
                                    .GetDescuentoCategoriaCliente(remito.Cliente.CategoriaClienteReal) : 0,
                Suspendida = dejarFacturaSuspendida,
            };

            // Single throws when the currency or price list ID does not exist.
            var monedaFacturacion = Context.EmptyMonedaSet.Single(x => x.IDMoneda == monedaID.ID);
            var listaPreciosFacturacion = Context.EmptyListaPrecioSet.Single(x => x.IDListaPrecio == listaPreciosID.ID);

            ProductoCommonMgr prodMgr = new ProductoCommonMgr(Context, CallerUser, Empresa, Sucursal);
            // Distinct SKU IDs mean each price is requested once, even when several lines share a
            // SKU.
            List<long> skus = remito.Lineas.Select(x => x.IDSKUEmpresa).Distinct().ToList();
            var precios = prodMgr.GetPreciosSKUsEmpresaForSales(skus, null, monedaFacturacion, listaPreciosFacturacion, Sucursal);

            FacturacionCommonMgr facMgr = new FacturacionCommonMgr(Context, CallerUser, Empresa, Sucursal);
            foreach (RemitoLinea item in remito.Lineas) // agrego las lineas del remito
            {
                decimal precio = 0;
                // A line whose SKU has no entry in the returned prices is invoiced at 0 rather
                // than failing.
                if (precios.Where(x => x.Key == item.IDSKUEmpresa).Any())
                    precio = precios.Where(x => x.Key == item.IDSKUEmpresa).FirstOrDefault().Value;

                // Quantity is taken from CantidadEnviar. The unit price and the list price both
                // start as the same list price.
                FacturaLinea facLinea = new FacturaLinea()
                {
                    Cantidad = item.CantidadEnviar,
                    Comentario = null,
                    Descuento = 0,
                    EsSaldo = item.SKUEmpresa.EsSaldo,
                    IDImpuestoIVA = item.SKUEmpresa.ProductoEmpresa.IDImpuesto,
                    Impuesto = item.SKUEmpresa.ProductoEmpresa.Impuesto.Tasa,
                    IDSKUEmpresa = item.IDSKUEmpresa,
                    SKUEmpresa = item.SKUEmpresa,
                    IDUnidadVenta = item.SKUEmpresa.IDUnidadVentas,
                    PrecioUnitario = precio,
                    PrecioUnitarioLista = precio
                };
                // The line text is built only after every field is set, because the template is
                // filled from facLinea itself.
                facLinea.TextoLinea = facMgr.CreateTextoLineaFactura(facLinea, txtLineaFactura);
                Context.ApplyChanges(facLinea);
                factura.Lineas.Add(facLinea);
            }

            // Totals have to be computed after all lines are added, because the payment term below
            // takes its amount from TotalFinalIVAIncl.
            facMgr.CalculateFacturaTotals(factura, true);

            #region Cobro

            var terminoPag = Context.EmptyTerminoPagoSet.Where(x => x.IDTerminoPago == terminoPago.ID).FirstOrDefault();
            // The full total goes to a single payment term in the invoice currency. For example, a
            // total of 1210 with VAT included gives one term of 1210.
            var facTMPago = new FacturaTerminoPago
            {
                IDMoneda = factura.IDMoneda.Value,
                Monto = factura.TotalFinalIVAIncl,
                IDTerminoPago = terminoPago.ID,
                Descripcion = descripcionTermiosPagos ?? ""
            };
            Context.ApplyChanges(facTMPago);
            factura.TerminosPago.Add(facTMPago);

            #endregion

            // The due date counts from DateTime.Today plus the term's days. For a term of 30 days
            // it falls 30 days from today.
            factura.FechaVencimiento = DateTime.Today.AddDays(terminoPag.DiasVencimientoFactura);

            // The flag chooses the path: a normal invoice goes through CreateFacturaMayorista,
            // while a suspended one goes through SuspenderFactura with its document type.
            if (!dejarFacturaSuspendida)
            {
                CreateFacturaMayorista(factura, null);
            }
            else
            {
                SuspenderFactura(factura, tipoDoc);
            }

            // Once linked, the remito fails the IDFactura check on any later attempt to invoice
            // it.
            remito.Factura = factura;

            // The invoice is applied before the remito that refers to it.
            Context.ApplyChanges(factura);
            Context.ApplyChanges(remito);

            return factura;
        }

        #endregion

        #region ImprimirTicketCambio

        /// <summary>
        /// Sólo debe llamarse este método si el tipo de documento de factura está configurado para usar la impresión customizada.
        /// </summary>
        public void ImprimirTicketCambio(EntityID<Factura> facturaID, bool imprimir1PorArticulo)
        {
            if (facturaID == null) throw new ArgumentNullException("factura");

            var factura = new FacturacionCommonMgr(Context, CallerUser, Empresa, Sucursal).GetFactura(facturaID);

            // Only invoices that are not suspended and already printed qualify. A set
            // FechaImpresion marks an invoice as printed.
            if (factura.Suspendida)
            {
                throw new BusinessException(Messages.Impresion_TicketCambio_FacturaSuspendida, ExceptionType.NOTIFICATION);
            }
            if (!factura.FechaImpresion.HasValue)
            {
                // esta situacion no deberia pasar nunca
                throw new BusinessException(Messages.Impresion_TicketCambio_FacturaTemporal, ExceptionType.NOTIFICATION);
            }

            var tipoDoc = Context.EmptyTipoDocumentoSet.Single(x => x.IDTipoDocumento == factura.IDTipoDocumento);
            var confMgr = new ConfiguracionCommonMgr(Context, CallerUser, Empresa, Sucursal);

            // The printer mapping is looked up for a fixed document type ID and the current POS.
            // With no mapping the method returns without printing anything.
            var mapeo = confMgr.FindMapeoImpresoraLocal(new EntityID<TipoDocumento>(-1000L), Pos.GetEntityID());

            if (mapeo != null)
            {
                if (mapeo.IsImpresionCustomizada)
                {
                    var pHeader = confMgr.GetValorParametro(Sucursal, ParametrosCodes.TICKET_CAMBIO_HEADER);
                    var pFooter = confMgr.GetValorParametro(Sucursal, ParametrosCodes.TICKET_CAMBIO_FOOTER);

                    if (pHeader == null) throw new BusinessException(Messages.Impresion_TicketCambio_ParamHEADER_NoDefinido, ExceptionType.NOTIFICATION);
                    if (pFooter == null) throw new BusinessException(Messages.Impresion_TicketCambio_ParamFOOTER_NoDefinido, ExceptionType.NOTIFICATION);

                    MileLio.Commons.Interfaces.Imprimible implImprimible = new DocumentoCommonMgr(Context, CallerUser, Empresa, Sucursal)
                                                    .GetImprimible(mapeo.ImplImprimible.Value);

                    string textoHeader = pHeader.GetString();
                    string textoFooter = pFooter.GetString();

                    // Header and footer parameters hold lines separated by '#', and empty segments
                    // are dropped. For example, "A##B" gives the two lines "A" and "B".
                    var linesHeader = textoHeader.Split(new[] { "#" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    var linesFooter = textoFooter.Split(new[] { "#" }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    // Printing is delegated to the pluggable Imprimible implementation named by
                    // the mapping, using the mapping's printer name, model, serial number and
                    // port.
                    implImprimible.PrintTicketCambio(factura, mapeo.NombreImpresoraSistema, imprimir1PorArticulo
                        , linesHeader, linesFooter, mapeo.ModeloImpresora, mapeo.NumeroSerieImpresora, mapeo.PuertoImpresora);
                }
                else
                {
                    throw new ErrorDeProgramacionException("No se puede imprimir ticket de cambio si el tipo de documento de la factura no está configurado para imprimir customizado.");
                }
            }
        }

        internal void ImprimirVoucherTC(IFactura factura, IFacturaMedioPagoTC medioPagoTC)
        {
            var confMgr = new ConfiguracionCommonMgr(Context, CallerUser, Empresa, Sucursal);

            // The voucher printer mapping is looked up by POS, not by document type.
            var mpImpr = confMgr.GetMapeoImpresoraVouchersTC(Pos.ID);

            if (mpImpr.IsImpresionCustomizada) // hasta el momento, siempre es customizada
            {
                var impl = new DocumentoCommonMgr(Context, CallerUser, Empresa, Sucursal)
                                    .GetImprimible(mpImpr.ImplImprimible.Value);

                // When the implementation cannot be loaded, support is mailed first and then a
                // BusinessException carries the message to the user.
                if (impl == null)
                {
                    MileLio.Common.Utils.MailUtils.SendMailToSupport("No se encontró el IMPRIMIBLE para el " + mpImpr.ImplImprimible.Value + " Sucursal " + Sucursal.Nombre);
                    throw new BusinessException("Error al cargar la impresión customizada: "
                        + mpImpr.ImplImprimible.Value + ". Actualice las extensiones y reinicie la aplicación.\n" + "Si el error persiste comuníquese con soporte");
                }

                impl.PrintVoucherTC(factura, medioPagoTC, mpImpr.NombreImpresoraSistema,
                        mpImpr.ModeloImpresora, mpImpr.NumeroSerieImpresora, mpImpr.PuertoImpresora);
            }
            else
            {
                throw new ErrorDeProgramacionException("Solo se puede imprimir voucher de tarjetas de crédito, para impresiones customizadas.");
            }
        }

        #endregion

        #region Calculos

        /// <summary>
        /// Adds up MontoPago of the cheque payments whose IDDocumento equals the invoice ID, and
        /// returns 0 when there are none. For example, cheques of 500 and 250 give 750.
        /// </summary>
        private decimal CalcularChequeTTL(EntityID<Factura> facturaID)
        {
            decimal importeTotalCheques = 0;
            List<FacturaMedioPagoCheque> medPC = Context.EmptyFacturaMedioPagoChequeSet
                    .Where(x => x.IDDocumento == facturaID.ID).ToList();
            foreach (var item in medPC)
            {
                importeTotalCheques = importeTotalCheques + item.MontoPago;
            }

            return importeTotalCheques;
        }

        /// <summary>
        /// Adds up MontoPago of the retention rows whose IDFacturaMedioPago matches the given ID,
        /// and returns 0 when none match.
        /// </summary>
        private decimal CalcularRetencionTTL(EntityID<Factura> facturaID)
        {
            decimal importeTotalRetenciones = 0;
            List<FacturaMedioPagoRetencion> medPR = Context.EmptyFacturaMedioPagoRetencionSet
                    .Where(x => x.IDFacturaMedioPago == facturaID.ID).ToList();
            foreach (var item in medPR)
            {
                importeTotalRetenciones = importeTotalRetenciones + item.MontoPago;
            }

            return importeTotalRetenciones;
        }

        #endregion

        #region UpdateFechaFacturaManual

        internal void UpdateFechaFacturaManual(EntityID<Factura> facturaID, DateTime fechaDocumento)
        {
            if (facturaID == null) throw new ArgumentNullException("facturaID");

            Factura factura = Context.EmptyFacturaSet.FirstOrDefault(x => x.IDDocumento == facturaID.ID);
            if (factura == null) throw new EntityNotFoundException(typeof(Factura), facturaID.ID);

            // Tracking must start before the date changes so that ApplyChanges records the new
            // date.
            factura.StartTracking();
            factura.FechaDocumento = fechaDocumento;

            // The series, number and date are validated with the new date already set. If the
            // check throws, ApplyChanges is never reached.
            CheckFacturaManualSerieNumeroFecha(factura);
            Context.ApplyChanges(factura);
        }

        #endregion

        #region Metodos de Instancia de FacturacionMgr

        /// <summary>
        /// Returns true when UltimoIDFacturaTemp(false) yields an ID, and false when it returns
        /// null.
        /// </summary>
        internal bool AreFacturasTemporalesEnCajaDelPos()
        {
            return UltimoIDFacturaTemp(false) != null;
        }
        #endregion
    }
}
