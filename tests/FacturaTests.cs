/*
 * Runs the branch facade against the test database to check vouchers (vales), suspended and
 * temporary invoices, rollback, cancellation and manual invoice dates. The private helpers build
 * the cases that several tests reuse: Vender sells with no change, Imprimir prints in a fresh
 * context, PagoVale attaches a voucher to the first payment, and Manual creates an invoice in the
 * FM series. Tests that sell call AbrirCaja first. Results are always read back through a new Db()
 * context or the facade, so each assertion reflects what was saved and not the in-memory objects.
 */
using System;
using System.Linq;
using MileLio.Common.BL;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;
using Xunit;

namespace MileLio.Branch.BL.Tests
{
    public class FacturaTests : BranchTestBase
    {
        /// <summary>
        /// Sells with zero change and zero for the last argument, and keeps only Item2 of the
        /// returned tuple, which is the saved invoice that callers read IDs and series from.
        /// </summary>
        private Factura Vender(Factura factura, FidelizacionCliente tarjeta = null)
        {
            return Facade.CreateFacturaRetail(factura, tarjeta, 0, 0).Item2;
        }

        /// <summary>
        /// The print goes through its own context, which is disposed right after, and uses this
        /// facade's POS. Later searches therefore see the invoice as printed.
        /// </summary>
        private void Imprimir(long id)
        {
            using (var ctx = Db())
                Facade.PrintFactura(ctx, id, Facade.Pos.GetEntityID(), false);
        }

        /// <summary>
        /// Sets both the loaded Vale entity and its foreign key on the first payment. The first
        /// payment must be the voucher line, as in ConVale and RollBackFactura_Errores.
        /// </summary>
        private static Factura PagoVale(Factura f, long idVale)
        {
            using (var ctx = Db())
                f.MediosPago[0].Vale = ctx.EmptyValeSet.Single(x => x.IDDocumento == idVale);
            f.MediosPago[0].ValeIDDocumento = idVale;
            return f;
        }

        // 1490 pagados con el vale V-1 (300), 590 en efectivo y 600 con tarjeta
        private Factura ConVale()
        {
            // The payment triples are read as medio-pago type, then an unexplained 1, then amount.
            // Voucher 1 covers 300, and 300 + 590 + 600 = 1490 matches the two-line invoice total.
            return PagoVale(NuevaFactura(1, DosLineas, new[] { 4m, 1, 300 }, new[] { 2m, 1, 590 }, new[] { 3m, 1, 600 }), 1);
        }

        private Factura Manual(long numero)
        {
            // A single payment of type 2 for the full 1490. The number is set by hand because FM
            // invoices use their own numbering.
            var f = NuevaFactura(3, DosLineas, new[] { 2m, 1, 1490 });
            f.SerieInterna = "FM";
            f.NumeroInterno = numero;
            f.FechaDocumento = DateTime.Now;
            return Vender(f);
        }

        /// <summary>
        /// Opens a new context for each call, so repeated calls always see the latest saved state.
        /// </summary>
        private static Vale Vale(long id)
        {
            using (var ctx = Db())
                return ctx.EmptyValeSet.Single(x => x.IDDocumento == id);
        }

        [Fact]
        public void CreateVale_CreateValeManual()
        {
            // The automatic series gives the next free number, V-6, for client 1.
            var vale = Facade.CreateVale(new EntityID<Cliente>(1), DateTime.Today, new EntityID<Moneda>(1), 500, new EntityID<TipoDocumento>(5), null);
            Assert.Equal(new object[] { "V-6", 500m, 1L }, new object[] { Vale(vale.IDDocumento).SerieYNroInterno, Vale(vale.IDDocumento).Monto, Vale(vale.IDDocumento).IDCliente });
            // The manual voucher keeps the series and number it is given, so VM and 7 become VM-7
            // for the invoice's client 2.
            var manual = Facade.CreateValeManual(new Factura { IDCliente = 2, FechaDocumento = DateTime.Today }, new EntityID<Moneda>(1),
                new EntityID<TipoDocumento>(5), 50, new SerieNumero { Serie = "VM", Numero = 7 }, null);
            Assert.Equal(new object[] { "VM-7", 50m, 2L }, new object[] { Vale(manual.IDDocumento).SerieYNroInterno, Vale(manual.IDDocumento).Monto, Vale(manual.IDDocumento).IDCliente });
        }

        [Fact]
        public void GetVales()
        {
            using (var ctx = Db())
            {
                // Marks voucher 1 as used before querying, so the usados flag has a used voucher
                // to include or leave out.
                ctx.EmptyValeSet.Single(x => x.IDDocumento == 1).FechaUso = DateTime.Now;
                ctx.SaveChanges();
            }
            // Assert.Equal on arrays compares order too. The expected sequences therefore fix the
            // order GetVales returns, which is not ID order.
            Func<bool, bool, long[]> vales = (cancelados, usados) => Facade.GetVales("12345678", cancelados, usados).Select(x => x.ID).ToArray();
            Assert.Equal(new long[] { 4, 2, 3 }, vales(false, false));
            Assert.Equal(new long[] { 4, 1, 2, 3 }, vales(false, true));
            // Voucher 5 shows up only when cancelled vouchers are asked for, and voucher 1 only
            // when used ones are.
            Assert.Equal(new long[] { 4, 5, 2, 3 }, vales(true, false));
            Assert.Equal(new long[] { 4, 5, 1, 2, 3 }, vales(true, true));
            Assert.Empty(Facade.GetVales("23456789", true, true));
        }

        [Fact]
        public void SearchVale()
        {
            // Vouchers 1 and 2 start out usable. Each of vouchers 3 to 5 and the missing ID 99
            // fails for a different reason, and each has its own message.
            Assert.True(Facade.SearchVale(new EntityID<Vale>(1)).PuedeUtilizarse);
            Assert.True(Facade.SearchVale(new EntityID<Vale>(2)).PuedeUtilizarse);
            Func<long, string> mensaje = id =>
            {
                var r = Facade.SearchVale(new EntityID<Vale>(id));
                Assert.False(r.PuedeUtilizarse);
                return r.Mensaje;
            };
            Assert.Equal(Messages.Vale_SucursalNoAutorizada, mensaje(3));
            Assert.Equal(StringUtils.FormatString(Messages.Vale_Vencido, Vale(4).FechaVencimiento), mensaje(4));
            Assert.Equal(StringUtils.FormatString(Messages.Vale_Cancelado, Vale(5).FechaCancelacion), mensaje(5));
            Assert.Equal(StringUtils.FormatString(Messages.Vale_NoExiste, 99), mensaje(99));
            AbrirCaja();
            // Paying with voucher 1 marks it used, so the same voucher is then rejected with its
            // FechaUso.
            Vender(ConVale());
            Assert.Equal(StringUtils.FormatString(Messages.Vale_Utilizado, Vale(1).FechaUso), mensaje(1));
        }

        [Fact]
        public void SucursalesAutorizadasRecepcionVale()
        {
            // The list holds only branch 2, yet branch 1 is still accepted and branch 3 is not.
            Assert.Equal(new long[] { 2 }, Facade.SucursalesAutorizadasRecepcionVale().Select(x => x.IDSucursal));
            Assert.Equal(new[] { true, true, false }, new long[] { 1, 2, 3 }.Select(x => Facade.SucursalAutorizadaRecepcionVale(new EntityID<Sucursal>(x))));
        }

        [Fact]
        public void CanUseValeVencidoAutomaticamente()
        {
            Assert.True(Facade.CanUseValeVencidoAutomaticamente(Vale(1)));
            // 5 dias de gracia del tipo de documento Vale
            Assert.True(Facade.CanUseValeVencidoAutomaticamente(new Vale { IDTipoDocumento = 5, FechaVencimiento = DateTime.Today.AddDays(-5) }));
            // The grace period is inclusive: five days past expiry passes and six days fails.
            Assert.False(Facade.CanUseValeVencidoAutomaticamente(new Vale { IDTipoDocumento = 5, FechaVencimiento = DateTime.Today.AddDays(-6) }));
        }

        [Fact]
        public void GetTipoDocumentoVale_GetTiposDocumentosForVentaVale()
        {
            using (var ctx = Db())
            {
                Assert.Equal(5, Facade.GetTipoDocumentoVale(ctx.EmptyTipoDocumentoSet.Single(x => x.IDTipoDocumento == 1)).IDTipoDocumento);
                // Document type 6 has no voucher document type, and the call returns null rather
                // than throwing.
                Assert.Null(Facade.GetTipoDocumentoVale(ctx.EmptyTipoDocumentoSet.Single(x => x.IDTipoDocumento == 6)));
            }
            Assert.Equal(new long[] { 5 }, Facade.GetTiposDocumentosForVentaVale().Select(x => x.IDTipoDocumento));
            // The facade from Ingresar("cajero", 1, 2) gets no voucher types for sale.
            Assert.Empty(Ingresar("cajero", 1, 2).GetTiposDocumentosForVentaVale());
        }

        [Fact]
        public void SuspenderFactura_ReanudarFactura()
        {
            var factura = NuevaFactura(1, DosLineas, new[] { 2m, 1, 1490 });
            Assert.False(Facade.AreFacturasSuspendidas());
            Facade.SuspenderFactura(factura);
            Assert.True(Facade.AreFacturasSuspendidas());
            Assert.True(Facade.AreFacturasSuspendidasTransact());
            // Suspended invoices are seen only through this facade, not through the one Ingresar
            // returns.
            Assert.False(Ingresar("cajero", 1, 2).AreFacturasSuspendidasTransact());
            Assert.Empty(Ingresar("cajero", 1, 2).GetFacturasForReaundacion(factura.TipoDocumento, factura.Moneda));
            var suspendida = Facade.GetFacturasForReaundacion(factura.TipoDocumento, factura.Moneda).Single();
            Assert.Equal(1490, suspendida.Total);
            using (var ctx = Db())
            {
                var reanudada = Facade.ReanudarFactura(new EntityID<Factura>(suspendida.ID), ctx.EmptyCategoriaProductoSet.ToList());
                // The resumed invoice comes back unsaved, with ID 0, the TEMP series, not
                // suspended and both lines kept. The suspended copy is removed at the same time.
                Assert.Equal(new object[] { 0L, "TEMP", false, 2 }, new object[] { reanudada.IDDocumento, reanudada.SerieInterna, reanudada.Suspendida, reanudada.Lineas.Count });
                Assert.False(Facade.AreFacturasSuspendidas());
                AbrirCaja();
                // Selling the resumed invoice takes the first number of series A.
                Assert.Equal("A-1", Vender(reanudada).SerieYNroInterno);
            }
            // The same factura object is suspended again to get an ID for the deletion check.
            Facade.SuspenderFactura(factura);
            var id = new EntityID<Factura>(Facade.GetFacturasForReaundacion(factura.TipoDocumento, factura.Moneda).Single().ID);
            Assert.True(Facade.EliminarFacturaSuspendida(id));
            Assert.False(Facade.AreFacturasSuspendidas());
            // Deleting an already deleted suspended invoice returns false instead of throwing.
            Assert.False(Facade.EliminarFacturaSuspendida(id));
        }

        [Fact]
        public void SearchFactura_FacturasTemporales()
        {
            AbrirCaja();
            var tipo = Facade.GetTipoDocumentoDefaultForFacturacion().TipoDocumento;
            Vender(NuevaFactura(1, DosLineas, new[] { 2m, 1, 1490 }));
            // Only the second sale's ID is kept. The first one is reached later as id - 1, which
            // assumes the two sales get consecutive IDs.
            var id = Vender(NuevaFactura(1, DosLineas, new[] { 3m, 1, 1490 })).IDDocumento;
            Assert.NotNull(Facade.SearchFactura(new EntityID<Factura>(id), true));
            var otra = Ingresar("cajero2", 2, 3);
            // With the true flag, the facade from Ingresar("cajero2", 2, 3) does not find this
            // invoice. With false it does.
            Assert.Null(otra.SearchFactura(new EntityID<Factura>(id), true));
            Assert.NotNull(otra.SearchFactura(new EntityID<Factura>(id), false));
            var f = Facade.GetFacturaForFacturacion(new EntityID<Factura>(id));
            // The saved sale has two lines and one card payment, which GetFacturaForFacturacion
            // loads with its related payment type and product code.
            Assert.Equal(new[] { 2, 1 }, new[] { f.Lineas.Count, f.MediosPago.Count });
            Assert.Equal(TipoMPago.TarjetaCredito, f.MediosPago[0].TipoMedioPago.TipoMPago);
            Assert.Equal("REM001", f.Lineas.Single(x => x.IDSKUEmpresa == 1).SKUEmpresa.ProductoEmpresa.Codigo);
            Assert.Equal(new object[] { id, false }, new object[] { Facade.GetUltimoDocumentoCreado(tipo).ID, Facade.GetUltimoDocumentoCreado(tipo).Impreso });
            Assert.True(Facade.AreFacturasTemporalesEnCajaDelPos());
            Assert.Equal(id, Facade.UltimoIDFacturaTempDePosActual().ID);
            // Nothing has been printed yet, so there is no last printed invoice.
            Assert.Null(Facade.GetUltimaFacturaImpresaEnPos(false));
            Imprimir(id);
            Assert.True(Facade.GetUltimoDocumentoCreado(tipo).Impreso);
            Assert.Equal(id, Facade.GetUltimaFacturaImpresaEnPos(false).ID);
            // After the print, the call with false finds the invoice and the call with true still
            // returns null.
            Assert.Null(Facade.GetUltimaFacturaImpresaEnPos(true));
            // Printing the newest temporary invoice moves the last temporary one back to the
            // earlier sale. Printing that one too leaves none.
            Assert.Equal(id - 1, Facade.UltimoIDFacturaTempDePosActual().ID);
            Imprimir(id - 1);
            Assert.False(Facade.AreFacturasTemporalesEnCajaDelPos());
            Assert.Null(Facade.UltimoIDFacturaTempDePosActual());
        }

        [Fact]
        public void RollBackFactura()
        {
            AbrirCaja();
            // 610: vale V-1 (300), 20 puntos de la tarjeta (200) y 110 en efectivo
            var factura = NuevaFactura(1, new[] { new long[] { 1, 1 } }, new[] { 4m, 1, 300 }, new[] { 1m, 1, 20 }, new[] { 2m, 1, 110 });
            using (var ctx = Db())
            {
                factura.MediosPago[0].Vale = ctx.EmptyValeSet.Single(x => x.IDDocumento == 1);
                factura.MediosPago[1].TarjetaFidFidelizacionCliente = ctx.EmptyFidelizacionClienteSet.Single(x => x.IDFidelizacionCliente == 1);
            }
            factura.MediosPago[0].ValeIDDocumento = 1;
            // Both the navigation entities and their foreign keys are set, as PagoVale does for
            // the voucher.
            factura.MediosPago[1].TarjetaFidIDFidelizacionCliente = 1;
            var id = Vender(factura).IDDocumento;
            // The card had 500 points. Using 20 for the payment leaves 480, and the rollback
            // brings it back to 500.
            Assert.Equal(480, Facade.SearchTarjetaFidelizacion(100001).Puntos);
            Facade.RollBackFactura(new EntityID<Factura>(id));
            using (var ctx = Db())
            {
                // The rollback removes the invoice and its cash movements, and sets the voucher
                // back to unused.
                Assert.False(ctx.EmptyFacturaSet.Any(x => x.IDDocumento == id));
                Assert.False(ctx.EmptyMovimientoCajaSet.Any(x => x.IDDocumento == id));
                // la salida se borra y se compensa
                Assert.Equal(new[] { -1m }, ctx.EmptyMovimientoStockSet.Where(x => x.IDSKUEmpresa == 1).Select(x => x.Cantidad));
                Assert.False(ctx.EmptyValeSet.Single(x => x.IDDocumento == 1).Utilizado);
                Assert.Equal(500, ctx.EmptyFidelizacionClienteSet.Single(x => x.IDFidelizacionCliente == 1).Puntos);
            }
        }

        [Fact]
        public void RollBackFactura_Errores()
        {
            AbrirCaja();
            var impresa = Vender(NuevaFactura(1, DosLineas, new[] { 2m, 1, 1490 })).IDDocumento;
            Imprimir(impresa);
            // A printed invoice that is not manual cannot be rolled back.
            Assert.Equal(Messages.RollBackFactura_SoloManualesONoImpresas,
                Error(() => Facade.RollBackFactura(new EntityID<Factura>(impresa))));
            // pagada con V-1 y 1280 con tarjeta: 90 de vuelto en vale
            var temporal = Vender(PagoVale(NuevaFactura(1, DosLineas, new[] { 4m, 1, 300 }, new[] { 3m, 1, 1280 }), 1));
            Assert.Equal(Messages.RollbackFactura_BorrarFacturaDeOtraCaja,
                Error(() => Ingresar("cajero", 1, 2).RollBackFactura(temporal.GetEntityID())));
            // The 90 change voucher created by the first sale, plus 1400 in cash, pays a new 1490
            // invoice. That blocks rolling back the sale that generated the voucher.
            Vender(PagoVale(NuevaFactura(1, DosLineas, new[] { 4m, 1, 90 }, new[] { 2m, 1, 1400 }), temporal.IDValeAutoGenerado.Value));
            Assert.Equal(Messages.RollbackFactura_ValeAutogeneradoUtilizado,
                Error(() => Facade.RollBackFactura(temporal.GetEntityID())));
            Assert.True(Vale(1).Utilizado); // el rechazo no libera el vale con que se pago
        }

        [Fact]
        public void AnularFactura()
        {
            AbrirCaja();
            // Passes the loyalty card found by number 100001, so the sale earns points. After
            // printing, the card shows 649.
            var id = Vender(ConVale(), Facade.SearchTarjetaFidelizacion(100001)).IDDocumento;
            Imprimir(id);
            Assert.Equal(649, Facade.SearchTarjetaFidelizacion(100001).Puntos);
            var nc = Facade.AnularFactura(new EntityID<Factura>(id), "Anulada", null, 0);
            using (var ctx = Db())
            {
                var f = ctx.EmptyFacturaSet.Single(x => x.IDDocumento == id);
                var n = ctx.EmptyFacturaSet.Single(x => x.IDDocumento == nc.IDDocumento);
                Assert.True(f.Extornada);
                // The credit note has document type 2, points back to the cancelled invoice and
                // takes NC-1.
                Assert.Equal(new object[] { 2L, id, "NC-1" }, new object[] { n.IDTipoDocumento, n.IDFacturaAnulacion, n.SerieYNroInterno });
                // Builds a text key from lines sorted by SKU and payments sorted by type. The
                // credit note must copy the invoice's quantities and amounts exactly.
                Func<Factura, string> detalle = x => string.Join(";", x.Lineas.OrderBy(l => l.IDSKUEmpresa).Select(l => l.IDSKUEmpresa + "x" + l.Cantidad))
                    + "|" + string.Join(";", x.MediosPago.OrderBy(m => m.IDTipoMedioPago).Select(m => m.IDTipoMedioPago + ":" + m.Monto));
                Assert.Equal(detalle(f), detalle(n));
                // Cancelling frees voucher 1 again.
                Assert.False(ctx.EmptyValeSet.Single(x => x.IDDocumento == 1).Utilizado);
                // se descuentan los puntos del efectivo y la tarjeta (59 + 60), no los del vale
                Assert.Equal(530, ctx.EmptyFidelizacionClienteSet.Single(x => x.IDFidelizacionCliente == 1).Puntos);
            }
            // A second cancellation fails with a message that carries the invoice ID.
            Assert.Equal(StringUtils.FormatString(ExceptionsMsgs.AnulacionFactura_FacturaYaAnulada, id),
                Error(() => Facade.AnularFactura(new EntityID<Factura>(id), "", null, 0)));
        }

        [Fact]
        public void AnularFactura_EfectivoConVuelto()
        {
            AbrirCaja();
            // 1490 pagados con 2000 en efectivo y 510 de vuelto: la nota de credito devuelve los 1490 que quedaron en caja
            var id = Facade.CreateFacturaRetail(NuevaFactura(1, DosLineas, new[] { 2m, 1, 2000 }), null, 510, 0).Item2.IDDocumento;
            Imprimir(id);
            Facade.AnularFactura(new EntityID<Factura>(id), "Anulada", null, 0);
            // The sale and its credit note cancel out, so the theoretical amount at closing adds
            // up to 0.
            Assert.Equal(0, Facade.CreateNewArqueoCaja(TipoArqueo.Cierre).Valores.Sum(x => x.MontoTeorico));
        }

        [Fact]
        public void UpdateFechaFacturaManual()
        {
            AbrirCaja();
            var fm5 = Manual(5).GetEntityID();
            var fm10 = Manual(10).GetEntityID();
            // Both manual invoices were dated DateTime.Now when they were sold.
            var hoy = Facade.SearchFactura(fm10, true).FechaDocumento;
            var ayer = DateTime.Today.AddDays(-1);
            // Moving FM-10 to yesterday would put it before FM-5, which is still dated today. The
            // error names FM-5 and its date.
            Assert.Equal(StringUtils.FormatString(ExceptionsMsgs.Facturacion_Manual_Existe_NumeroAnteriorYFechaPosterior, "FM", 5, Facade.SearchFactura(fm5, true).FechaDocumento),
                Error(() => Facade.UpdateFechaFacturaManual(fm10, ayer)));
            // FM-5 can go back to yesterday because no lower number has a later date.
            Facade.UpdateFechaFacturaManual(fm5, ayer);
            // Moving FM-5 to tomorrow would put it after FM-10, so the error names FM-10 and its
            // date.
            Assert.Equal(StringUtils.FormatString(ExceptionsMsgs.Facturacion_Manual_Existe_NumeroPosteriorYFechaAnterior, "FM", 10, Facade.SearchFactura(fm10, true).FechaDocumento),
                Error(() => Facade.UpdateFechaFacturaManual(fm5, DateTime.Today.AddDays(1))));
            // las fechas rechazadas no quedan grabadas
            Assert.Equal(new[] { ayer, hoy }, new[] { fm5, fm10 }.Select(x => Facade.SearchFactura(x, true).FechaDocumento));
        }
    }
}
