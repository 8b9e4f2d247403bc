/*
 * Tests retail sales through the facade: invoices created with payments, change and loyalty
 * points. Each sale is checked for its stock and till movements, and the change paid with a vale
 * or in another currency. The tests also cover errors on a closed till or a repeated manual
 * number, and the change and points worked out without saving. The remaining tests check the
 * lookups the sales screen needs: payment plans and promotions, menu configuration, products,
 * customers and sellers, and points conversion. Most tests call AbrirCaja first, because invoicing
 * needs an open till.
 */
using System;
using System.Linq;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;
using Xunit;

namespace MileLio.Branch.BL.Tests
{
    public class VentaTests : BranchTestBase
    {
        [Fact]
        public void CreateFacturaRetail()
        {
            var apertura = AbrirCaja();
            // 1000 through payment type 2 and 600 through type 3 pay for a total of 1490, leaving
            // 110 in change. The third argument passes that 110 as cash change.
            var venta = Facade.CreateFacturaRetail(NuevaFactura(1, DosLineas, new[] { 2m, 1, 1000 }, new[] { 3m, 1, 600 }),
                Facade.SearchTarjetaFidelizacion(100001), 110, 0);
            // The points equal the total at 10 per point: 1490 / 10 = 149.
            Assert.Equal(new[] { 110m, 0, 149 }, new[] { venta.Item1.VueltoEfectivoEnMonedaFactura, venta.Item1.VueltoValeEnMonedaFactura, venta.Item1.PuntosGenerados });
            using (var ctx = Db())
            {
                var f = ctx.EmptyFacturaSet.Single(x => x.IDDocumento == venta.Item2.IDDocumento);
                Assert.Equal("A-1", f.SerieYNroInterno);
                Assert.Equal(apertura.IDArqueoCaja, f.IDArqueoApertura);
                var stock = ctx.EmptyMovimientoStockSet.Where(x => x.IDDocumento == f.IDDocumento).OrderBy(x => x.IDSKUEmpresa).ToList();
                Assert.Equal(new long[] { 1, 4 }, stock.Select(x => x.IDSKUEmpresa));
                // Each of the two lines produces one stock movement of quantity 1, with the same
                // movement type and location.
                Assert.All(stock, x => Assert.Equal(new[] { 2m, 11, 1 }, new[] { x.IDTipoMovimiento, x.IDUbicacion, x.Cantidad }));
                var caja = ctx.EmptyMovimientoCajaSet.Where(x => x.IDDocumento == f.IDDocumento).OrderBy(x => x.IDTipoMedioPago).ToList();
                // The cash movement records 1000 − 110 = 890, the amount the till keeps. The other
                // payment stays at 600.
                Assert.Equal(new[] { 2m, 890, 3, 600 }, caja.SelectMany(x => new[] { x.IDTipoMedioPago, x.Monto }));
                Assert.All(caja, x => Assert.Equal(apertura.IDArqueoCaja, x.IDArqueoApertura));
                // The card had 500 points, plus 149 = 649.
                Assert.Equal(649, ctx.EmptyFidelizacionClienteSet.Single(x => x.IDFidelizacionCliente == 1).Puntos);
            }
            // Internal numbering goes on from A-1 to A-2.
            Assert.Equal("A-2", Facade.CreateFacturaRetail(NuevaFactura(1, DosLineas, new[] { 2m, 1, 1490 }), null, 0, 0).Item2.SerieYNroInterno);
        }

        [Fact]
        public void CreateFacturaRetail_VueltoEnVale()
        {
            AbrirCaja();
            // 610 pagados con el vale V-1 (300) y 400 con tarjeta: el vuelto de 90 no lo cubre el efectivo
            var factura = NuevaFactura(1, new[] { new long[] { 1, 1 } }, new[] { 4m, 1, 300 }, new[] { 3m, 1, 400 });
            using (var ctx = Db())
                factura.MediosPago[0].Vale = ctx.EmptyValeSet.Single(x => x.IDDocumento == 1);
            factura.MediosPago[0].ValeIDDocumento = 1;
            var venta = Facade.CreateFacturaRetail(factura, null, 0, 0);
            Assert.Equal(new[] { 0m, 90 }, new[] { venta.Item1.VueltoEfectivoEnMonedaFactura, venta.Item1.VueltoValeEnMonedaFactura });
            using (var ctx = Db())
            {
                var vale = ctx.EmptyValeSet.Single(x => x.IDDocumento == venta.Item2.IDValeAutoGenerado);
                // The change is issued as a new vale from the vale series, for the full 90.
                Assert.Equal("V-6", vale.SerieYNroInterno);
                Assert.Equal(90, vale.Monto);
                var usado = ctx.EmptyValeSet.Single(x => x.IDDocumento == 1);
                Assert.True(usado.Utilizado);
                // The used vale is linked to the invoice's payment line, which shows where it was
                // spent.
                Assert.Equal(venta.Item2.MediosPago[0].IDFacturaMediopago, usado.IDFacturaMedioPagoUso);
            }
        }

        [Fact]
        public void CreateFacturaRetail_EfectivoEnDolares()
        {
            AbrirCaja();
            // 1220 pagados con 40 dolares (1600 a 40): el vuelto de 380 se da en dolares (9.5) y la caja suma 30.5 dolares
            var venta = Facade.CreateFacturaRetail(NuevaFactura(1, new[] { new long[] { 1, 2 } }, new[] { 2m, 2, 40 }), null, 0, 9.5m);
            // 40 at a rate of 40 is 1600; 1600 − 1220 = 380 in the invoice currency.
            Assert.Equal(380, venta.Item1.VueltoEfectivoEnMonedaFactura);
            using (var ctx = Db())
            {
                var mov = ctx.EmptyMovimientoCajaSet.Single(x => x.IDDocumento == venta.Item2.IDDocumento);
                // The movement stays in currency 2 and nets the change: 40 − 9.5 = 30.5.
                Assert.Equal(new[] { 2m, 30.5m, 40 }, new[] { mov.IDMoneda, mov.Monto, mov.Cotizacion });
            }
        }

        [Fact]
        public void CreateFacturaRetail_Errores()
        {
            var cerrada = NuevaFactura(1, DosLineas, new[] { 2m, 1, 1490 });
            // Invoicing before the till is opened fails with the closed-till message.
            Assert.Equal(Messages.MovimientoCaja_CajaCerrada, Error(() => Facade.CreateFacturaRetail(cerrada, null, 0, 0)));
            AbrirCaja();
            Func<Factura> manual = () =>
            {
                // Type 3 takes an explicit series, number and date, which the user enters instead
                // of the system numbering them.
                var f = NuevaFactura(3, DosLineas, new[] { 2m, 1, 1490 });
                f.SerieInterna = "FM";
                f.NumeroInterno = 5;
                f.FechaDocumento = DateTime.Now;
                return f;
            };
            var primera = Facade.CreateFacturaRetail(manual(), null, 0, 0).Item2;
            // The message names the document type, the series and number, and the ID of the
            // invoice that already uses them.
            Assert.Equal(StringUtils.FormatString(Messages.DocumentoManual_ExisteSerieNumero, "Factura manual", "FM", 5, primera.IDDocumento),
                Error(() => Facade.CreateFacturaRetail(manual(), null, 0, 0)));
        }

        [Fact]
        public void GetReturnFactura()
        {
            var tarjeta = Facade.SearchTarjetaFidelizacion(100001).TarjetaFidelizacion;
            // Gives the same change and points as the saved sale with the same payments, without
            // creating an invoice.
            var r = Facade.GetReturnFactura(NuevaFactura(1, DosLineas, new[] { 2m, 1, 1000 }, new[] { 3m, 1, 600 }), tarjeta);
            Assert.Equal(new[] { 110m, 0, 149 }, new[] { r.VueltoEfectivoEnMonedaFactura, r.VueltoValeEnMonedaFactura, r.PuntosGenerados });
            r = Facade.GetReturnFactura(NuevaFactura(1, DosLineas, new[] { 2m, 1, 50 }, new[] { 3m, 1, 1600 }), null);
            // 50 + 1600 pays 160 over 1490. Cash change stops at the 50 paid in cash, and the
            // other 110 goes to a vale. With no card there are no points.
            Assert.Equal(new[] { 50m, 110, 0 }, new[] { r.VueltoEfectivoEnMonedaFactura, r.VueltoValeEnMonedaFactura, r.PuntosGenerados });
            // 1000 + 400 = 1400 doesn't cover 1490, so null comes back.
            Assert.Null(Facade.GetReturnFactura(NuevaFactura(1, DosLineas, new[] { 2m, 1, 1000 }, new[] { 3m, 1, 400 }), tarjeta));
        }

        [Fact]
        public void CheckMediosPagoHabilitadosForFacturacion()
        {
            Assert.True(Facade.CheckMediosPagoHabilitadosForFacturacion());
            using (var ctx = Db())
            {
                // Enabling payment type 5 on the branch makes the check fail, which suggests that
                // type lacks something billing needs.
                ctx.EmptySucursalSet.Single(x => x.IDSucursal == 1).TiposMediosPagoHabilitados.Add(ctx.EmptyTipoMedioPagoSet.Single(x => x.IDTipoMedioPago == 5));
                ctx.SaveChanges();
            }
            Assert.False(Facade.CheckMediosPagoHabilitadosForFacturacion());
        }

        [Fact]
        public void GetPlanesPagoSucursal()
        {
            Assert.Equal(new long[] { 1, 2, 3 }, Facade.GetPlanesPagoSucursal().Select(x => x.IDPlanPagos).OrderBy(x => x));
            // Branch 2 has only plans 1 and 3.
            Assert.Equal(new long[] { 1, 3 }, Ingresar("cajero2", 2, 3).GetPlanesPagoSucursal().Select(x => x.IDPlanPagos).OrderBy(x => x));
        }

        [Fact]
        public void GetPlanesYPromosHabilitadasSucursal()
        {
            var planes = Facade.GetPlanesYPromosHabilitadasSucursal();
            // Picks the single entry for a card and bank pair and lists its plans (P) and
            // financial promotions (F) in order.
            Func<long, long?, string> items = (tarjeta, banco) => string.Join(",", planes
                .Single(x => x.Item1.IDTarjetaCredito == tarjeta && (x.Item2 == null ? (long?)null : x.Item2.IDBanco) == banco).Item3
                .Select(o => o is PlanPagos ? "P" + ((PlanPagos)o).IDPlanPagos : "F" + ((PromocionFinanciera)o).IDPromocionFinanciera));
            Assert.Equal(6, planes.Count);
            // With no bank, card 1 offers plans 1 and 2 and promotion 1.
            Assert.Equal("P1,P2,F1", items(1, null));
            Assert.Contains("F1", items(1, 1));
            Assert.Equal("P1,P2,F1", items(1, 2)); // la promocion 2 (banco 2) esta vencida
            Assert.Equal("P3", items(2, 1));
        }

        [Fact]
        public void GetTipoDocumentoDefaultForFacturacion_GetConfiguracionMenu()
        {
            Assert.Equal(1, Facade.GetTipoDocumentoDefaultForFacturacion().IDTipoDocumento);
            // The true/true case narrows the menu to type 3. The return menu holds only type 2.
            Assert.Equal(new long[] { 1, 3, 4 }, Facade.GetConfiguracionMenu(TipoDoc.Factura, false, null).Select(x => x.IDTipoDocumento));
            Assert.Equal(new long[] { 3 }, Facade.GetConfiguracionMenu(TipoDoc.Factura, true, true).Select(x => x.IDTipoDocumento));
            Assert.Equal(new long[] { 2 }, Facade.GetConfiguracionMenu(TipoDoc.Devolucion, false, null).Select(x => x.IDTipoDocumento));
            using (var ctx = Db())
            {
                foreach (var c in ctx.EmptyConfiguracionMenuPOSSet.Where(x => x.IDPOS == 1 && x.TipoDoc == TipoDoc.Factura))
                    c.EsDefault = c.IDTipoDocumento == 4;
                ctx.SaveChanges();
            }
            Assert.Equal(4, Facade.GetTipoDocumentoDefaultForFacturacion().IDTipoDocumento);
        }

        [Fact]
        public void GetProductoByCode()
        {
            Assert.Equal("REM001", Facade.GetProductoByCode("REM001").Codigo);
            // A barcode resolves to the product with that code. Unknown codes give null.
            Assert.Equal("LIB001", Facade.GetProductoByCode("9789974000042").Codigo);
            Assert.Null(Facade.GetProductoByCode("XYZ999"));
        }

        [Fact]
        public void GetClienteForFacturacion()
        {
            // The customer ID decides the subtype: 1 is retail, 10 wholesale and 20 employee. Each
            // comes with the related data the tests read.
            var retail = Assert.IsType<ClienteRetail>(Facade.GetClienteForFacturacion(1, null));
            Assert.Equal("MileLio Club", retail.Fidelizaciones.Single().TarjetaFidelizacion.Nombre);
            Assert.Equal(1, retail.CategoriaCliente.ListaPrecio.IDListaPrecio);
            var mayorista = Assert.IsType<ClienteMayorista>(Facade.GetClienteForFacturacion(10, null));
            Assert.Equal(2, mayorista.DatosEmpresa.Direcciones.Single().Direccion.IDDireccion);
            Assert.Equal(1, Assert.IsType<Empleado>(Facade.GetClienteForFacturacion(20, null)).TipoEmpleado.IDTipoEmpleado);
        }

        [Fact]
        public void GetVendedoresSucursalByFilter()
        {
            Assert.Equal(new[] { "vendedor", "cajero" }, Facade.GetVendedoresSucursalByFilter(null, null, null, null, true).Select(x => x.NombreUsuario));
            Assert.Equal(new[] { "cajero" }, Facade.GetVendedoresSucursalByFilter(null, "ana", "rodr", null, true).Select(x => x.NombreUsuario));
            // The fourth argument and a false last flag give a different list, one that includes
            // the inactive user.
            Assert.Equal(new[] { "vendedor", "inactivo" }, Facade.GetVendedoresSucursalByFilter(null, null, null, 2, false).Select(x => x.NombreUsuario));
        }

        [Fact]
        public void TarjetaFidelizacion_ConvertPuntos()
        {
            var fid = Facade.SearchTarjetaFidelizacion(100001);
            Assert.Equal(500, fid.Puntos);
            Assert.Null(Facade.SearchTarjetaFidelizacion(999));
            // Customer 1's card is the one found by number; customer 2 has none.
            Assert.Equal(fid.IDFidelizacionCliente, Facade.GetTarjetaFidelizacion((ClienteRetail)Facade.GetClienteForFacturacion(1, null)).IDFidelizacionCliente);
            Assert.Null(Facade.GetTarjetaFidelizacion((ClienteRetail)Facade.GetClienteForFacturacion(2, null)));
            var usd = new EntityID<Moneda>(2);
            // 123.45 USD a 40 = 4938 pesos, a 10 pesos por punto
            var puntos = Facade.ConvertMonedaToPuntos(123.45m, usd, fid.TarjetaFidelizacion);
            Assert.Equal(493.8m, puntos);
            // Converting back gives the original amount, so the two conversions are exact inverses
            // here.
            Assert.Equal(123.45m, Facade.ConvertPuntosToMoneda(puntos, usd, fid.TarjetaFidelizacion));
        }

        [Fact]
        public void HayIvaNegativo()
        {
            Func<decimal[][], bool> hay = lineas =>
            {
                var f = new Factura();
                f.Lineas.AddRange(lineas.Select(l => new FacturaLinea { Impuesto = l[0], Cantidad = l[1], PrecioUnitario = l[2] }));
                return FacturacionMgr.HayIvaNegativo(f);
            };
            // Rate 10 appears only on a negative-quantity line (−800), so there is negative tax.
            Assert.True(hay(new[] { new[] { 22m, 1, 500 }, new[] { 10m, -1, 800 } }));
            Assert.False(hay(new[] { new[] { 22m, 1, 500 }, new[] { 10m, 1, 800 } }));
            // The 22% rate nets 500 − 800 = −300 and still gives false, because the same rate also
            // has a sold line.
            Assert.False(hay(new[] { new[] { 22m, 1, 500 }, new[] { 22m, -1, 800 } }));
            // Rate 10 nets 1600 − 800 = 800, which is positive.
            Assert.False(hay(new[] { new[] { 22m, 1, 500 }, new[] { 10m, 2, 800 }, new[] { 10m, -1, 800 } }));
        }
    }
}
