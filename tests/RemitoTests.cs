/*
 * Tests invoicing of remitos and numbering of pre-printed forms. Facturar invoices one remito with
 * fixed document type, currency and price list. VenderEImprimir creates and prints a retail
 * invoice, and printing takes the next pre-printed number. The tests check which remitos stay
 * uninvoiced and the totals, dates and links on the invoices produced. They also check the
 * messages when invoicing can't go ahead, series changes, and which document type was printed
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Common.BL;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;
using Xunit;

namespace MileLio.Branch.BL.Tests
{
    public class RemitoTests : BranchTestBase
    {
        /// <summary>
        /// Null promos become an empty list. A null termino passes no payment term, so the
        /// customer's or company's default must exist, otherwise FacturarRemito_Errores gets the
        /// missing-term message.
        /// </summary>
        private void Facturar(long remito, bool suspendida = false, List<PromocionEnGrupo> promos = null, long? termino = null)
        {
            Facade.FacturarRemito(Id<Remito>(remito), Id<TipoDocumento>(4), suspendida, true, Id<Moneda>(1), Id<ListaPrecio>(2),
                promos ?? new List<PromocionEnGrupo>(), termino.HasValue ? Id<TerminoPago>(termino.Value) : null, "plazo");
        }

        private Factura VenderEImprimir(long tipoDoc)
        {
            // Item2 is the saved invoice. Printing it through a context from Db() for the facade's
            // POS assigns its pre-printed number.
            var f = Facade.CreateFacturaRetail(NuevaFactura(tipoDoc, new[] { new long[] { 1, 2 } }, new[] { 2m, 1, 1220 }), null, 0, 0).Item2;
            using (var ctx = Db())
                Facade.PrintFactura(ctx, f.ID, Facade.Pos.GetEntityID(), false);
            return f;
        }

        [Fact]
        public void CreateFacturaMayorista()
        {
            var apertura = AbrirCaja();
            var factura = NuevaFactura(4, new[] { new long[] { 1, 2 } }, new[] { 2m, 1, 1220 });
            factura.IDCliente = 10;
            // Dato5 lists remitos 6 and 7. After saving, both point to the new invoice and remito
            // 8 stays unlinked.
            factura.Dato5 = "6;7";
            var id = Facade.CreateFacturaMayorista(factura, null).ID;
            var db = Db();
            var guardada = db.EmptyFacturaSet.Single(x => x.IDDocumento == id);
            // A wholesale invoice takes the internal series B and is tied to the till opening.
            Assert.Equal(new object[] { TipoFactura.Mayorista, "B-1", apertura.IDArqueoCaja, 1220m },
                new object[] { guardada.TipoFactura, guardada.SerieYNroInterno, guardada.IDArqueoApertura, guardada.TotalFinalIVAIncl });
            Assert.Equal(new long?[] { id, id, null }, db.EmptyRemitoSet.OrderBy(x => x.IDDocumento).Select(x => x.IDFactura).ToArray());
        }

        [Fact]
        public void GetRemitosNoFacturadosByFilter()
        {
            Func<List<RemitoSelectionData>, long[]> ids = l => l.Select(x => x.ID).ToArray();
            // Type 6, warehouse 1 and state Enviado match remitos 6, 7 and 8.
            Assert.Equal(new long[] { 6, 7, 8 }, ids(Facade.GetRemitosNoFacturadosByFilter(Id<TipoDocumento>(6), Id<Deposito>(1), null, EstadoRemito.Enviado, null, null, null)));
            Assert.Equal(new long[] { 7 }, ids(Facade.GetRemitosNoFacturadosByFilter(null, null, null, null, new DateTime(2026, 12, 6, 15, 0, 0), new DateTime(2026, 12, 6, 9, 0, 0), null)));
            Assert.Equal(new long[] { 8 }, ids(Facade.GetRemitosNoFacturadosByFilter(null, null, null, null, null, null, Id<ClienteMayorista>(12))));
            // No remito is in state Recibido.
            Assert.Empty(Facade.GetRemitosNoFacturadosByFilter(null, null, null, EstadoRemito.Recibido, null, null, null));
            AbrirCaja();
            Facturar(6);
            // Once invoiced, remito 6 no longer counts as uninvoiced.
            Assert.Equal(new long[] { 7, 8 }, ids(Facade.GetRemitosNoFacturadosByFilter(null, null, null, null, null, null, null)));
        }

        [Fact]
        public void TryFacturarRemitos()
        {
            Assert.True(Facade.TryFacturarRemitos(new List<EntityID<Remito>> { Id<Remito>(6), Id<Remito>(8) }));
            // Remito 7 fails the check, which turns the whole list false even though remito 6
            // passes.
            Assert.False(Facade.TryFacturarRemitos(new List<EntityID<Remito>> { Id<Remito>(6), Id<Remito>(7) }));
            using (var ctx = Db())
            {
                var empresa = ctx.EmpresaSet.Single();
                empresa.StartTracking();
                // A company default payment term is enough for remito 7 to pass.
                empresa.IDTerminoPagoDefault = 2;
                ctx.ApplyChanges(empresa);
                ctx.SaveChanges();
            }
            Assert.True(Ingresar("cajero", 1, 1).TryFacturarRemitos(new List<EntityID<Remito>> { Id<Remito>(7) }));
        }

        [Fact]
        public void FacturarRemito()
        {
            AbrirCaja();
            var promo = new PromocionEnGrupo { Promocion = Db().CreateObjectSet<Promocion>().Single() };
            Facturar(6, false, new List<PromocionEnGrupo> { promo });
            var db = Db();
            var f = db.EmptyRemitoSet.Single(x => x.IDDocumento == 6).Factura;
            Assert.Equal(new[] { "REM001 Remera básica T.M Primera|10|400|400", "JEA001 Jean clásico T.42 Primera|5|1200|600" },
                f.Lineas.Select(x => x.TextoLinea + "|" + x.Cantidad + "|" + x.PrecioUnitario + "|" + x.DescuentoPromoReglas).ToArray());
            Assert.Equal(new object[] { 10980m, DateTime.Today.AddDays(30), false, true, 1, 1000m, "B-1" },
                new object[] { f.TotalFinalIVAIncl, f.FechaVencimiento, f.Suspendida, f.FechaImpresion.HasValue, f.PromocionesAplicadas.Count,
                    f.PromocionesAplicadas[0].DescuentoAplicado, f.SerieYNroInterno });
            // The invoice takes the seller and a note built from the remito's series and number.
            Assert.Equal("2 Remito R-1: Pedido 1001", f.IDVendedor + " " + f.Observaciones);
            // A suspended invoice with payment term 2 isn't printed, and it falls due in 60 days
            // instead of 30.
            Facturar(7, true, null, 2);
            var s = Db().EmptyRemitoSet.Single(x => x.IDDocumento == 7).Factura;
            Assert.Equal(new object[] { true, false, DateTime.Today.AddDays(60), 1952m }, new object[] { s.Suspendida, s.FechaImpresion.HasValue, s.FechaVencimiento, s.TotalFinalIVAIncl });
            Assert.Equal(10980m, f.TerminosPago.Single().Monto);
            var cierre = Facade.SaveArqueoCaja(Facade.CreateNewArqueoCaja(TipoArqueo.Cierre), true);
            // The closing counts 10980 as sales in the local currency, so the suspended invoice of
            // 1952 is left out.
            Assert.Equal(10980m, Db().EmptyArqueoCajaSet.Single(x => x.IDArqueoCaja == cierre.IDArqueoCaja).TotalVentasML);
        }

        [Fact]
        public void FacturarRemito_Errores()
        {
            AbrirCaja();
            Facturar(6);
            Assert.Equal(StringUtils.FormatString(Messages.FacturarRemito_RemitoYaFacturado, "R-1"), Error(() => Facturar(6)));
            // Remito 8's customer is suspended, so it can't be invoiced.
            Assert.Equal(StringUtils.FormatString(Messages.FacturarRemito_ClienteSuspendido, "R-3", "Tienda Este"), Error(() => Facturar(8)));
            Assert.Equal(Messages.FacturacionRemitos_ClienteOEmpresaSinTerminoPagoDef, Error(() => Facturar(7)));
            // Only the first invoicing succeeded; the failures saved nothing.
            Assert.Single(Db().EmptyFacturaSet);
        }

        [Fact]
        public void GetSiguienteNumeroPreimpreso()
        {
            var n = Facade.GetSiguienteNumeroPreimpreso(Id<TipoDocumento>(1));
            Assert.Equal("A-1001", n.Serie + "-" + n.Numero);
            // Type 4 has no pre-printed form, so there is no next number.
            Assert.Null(Facade.GetSiguienteNumeroPreimpreso(Id<TipoDocumento>(4)));
            n = Ingresar("cajero", 1, 2).GetSiguienteNumeroPreimpreso(Id<TipoDocumento>(1));
            // Numbering is per POS: POS 2 uses its own series A2, starting from 501.
            Assert.Equal("A2-501", n.Serie + "-" + n.Numero);
        }

        [Fact]
        public void CambioLibreta()
        {
            // Switches form 1 to series C, starting at 1.
            Facade.CambioLibreta(Id<FormularioNumerador>(1), "C", 1);
            var n = Facade.GetSiguienteNumeroPreimpreso(Id<TipoDocumento>(1));
            Assert.Equal("C-1", n.Serie + "-" + n.Numero);
            AbrirCaja();
            var id = VenderEImprimir(1).ID;
            // The printed invoice uses the new series' first number.
            Assert.Equal("C-1", Db().EmptyFacturaSet.Single(x => x.IDDocumento == id).SerieYNroPreimpreso);
        }

        [Fact]
        public void GetFormulariosDocumento()
        {
            AbrirCaja();
            VenderEImprimir(1);
            var f = VenderEImprimir(1);
            // Two printed invoices take A-1001 and A-1002; looking up the second by its internal
            // series and number returns A-1002.
            Assert.Equal(new[] { "A-1002" }, Facade.GetFormulariosDocumento(Id<TipoDocumento>(1), f.SerieInterna, f.NumeroInterno).Select(x => x.Serie + "-" + x.Numero).ToArray());
            Assert.Empty(Facade.GetFormulariosDocumento(Id<TipoDocumento>(1), "A", 99));
        }

        [Fact]
        public void GetFormulariosDeDocumentosPOS()
        {
            Assert.Equal(new long[] { 1, 2 }, Facade.GetFormulariosDeDocumentosPOS("TICKET").Select(x => x.IDFormularioNumerador).OrderBy(x => x).ToArray());
            // No POS form is set up for FACTURA.
            Assert.Empty(Facade.GetFormulariosDeDocumentosPOS("FACTURA"));
        }

        [Fact]
        public void GetTipoDocumentoContraDocumento()
        {
            Assert.Equal(2, Facade.GetTipoDocumentoContraDocumento(Id<TipoDocumento>(4)).IDTipoDocumento);
            // Type 5 has no counter-document type.
            Assert.Null(Facade.GetTipoDocumentoContraDocumento(Id<TipoDocumento>(5)));
        }

        [Fact]
        public void GetLastTipoDocumentoImpreso()
        {
            var tipos = Db().EmptyTipoDocumentoSet.Where(x => x.IDTipoDocumento == 1 || x.IDTipoDocumento == 4).ToList();
            Assert.Null(Facade.GetLastTipoDocumentoImpreso(tipos));
            AbrirCaja();
            VenderEImprimir(4);
            VenderEImprimir(1);
            // Of types 1 and 4, type 1 was printed last.
            Assert.Equal(1, Facade.GetLastTipoDocumentoImpreso(tipos).IDTipoDocumento);
            Facturar(6);
            // Invoicing remito 6 prints a type 4 document, which becomes the latest.
            Assert.Equal(4, Facade.GetLastTipoDocumentoImpreso(tipos).IDTipoDocumento);
        }
    }
}
