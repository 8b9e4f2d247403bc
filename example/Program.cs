/*
 * Runs one cashier shift end to end against an in-memory database restored from a JSON file. It
 * logs in through BranchFacade, opens the POS's cash box with an opening count, sells one item
 * paid in cash, closes the box with a closing count and lists the remittance movements tied to the
 * opening. Every step goes through the same facade, so the user, branch and POS it resolved at
 * login carry through all calls. CreateFactura builds the invoice the way a POS would before the
 * facade records it.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Linq;
using MileLio.Branch.BL;
using MileLio.Common.BL;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Branch.Example
{
    public static class Program
    {
        public static void Main()
        {
            // Seeds the in-memory store before any context is opened; the path is built from
            // AppContext.BaseDirectory, so the data file must sit under Data next to the
            // executable.
            InMemoryDatabase.Restore("name=MileLioEntities", AppContext.BaseDirectory + "Data/BranchData.json");

            // Logs in for branch 1 and POS 1; the facade keeps the user, branch and POS it
            // resolved, which the next line prints.
            var facade = new BranchFacade("cajero", "1234", new EntityID<Sucursal>(1), new EntityID<POS>(1));
            Console.WriteLine("Login: usuario {0}, sucursal {1}, POS {2}", facade.CallerUser.NombreUsuario, facade.Sucursal.Nombre, facade.Pos.Descripcion);

            // The opening count is created and saved at once without edits, with false as the
            // second SaveArqueoCaja argument, while the closing call below passes true.
            var apertura = facade.SaveArqueoCaja(facade.CreateNewArqueoCaja(TipoArqueo.Apertura), false);
            Console.WriteLine("Apertura: arqueo {0} de la caja {1}, diferencia {2:0.00}, caja abierta: {3}",
                apertura.IDArqueoCaja, apertura.IDCaja, apertura.MontoDiferencia, facade.IsCajaDelPOSAbierta());

            // Two units of the product with this barcode, paid with 1500 in cash.
            var factura = CreateFactura(facade, "7730001000011", 2, 1500);
            // The change is worked out before the sale is recorded, and its cash part is handed to
            // CreateFacturaRetail below.
            var vuelto = facade.GetReturnFactura(factura, null);
            Console.WriteLine("Factura: {0} x {1:0.00} + IVA {2:0.00} = {3:0.00}, paga {4:0.00} en efectivo, vuelto {5:0.00}",
                factura.Lineas[0].Cantidad, factura.Lineas[0].PrecioUnitario, factura.TotalImpuestos, factura.TotalFinalIVAIncl,
                factura.MediosPago[0].Monto, vuelto.VueltoEfectivoEnMonedaFactura);

            // Item2 of the result is the recorded invoice and Item1 the change breakdown, as the
            // printout shows.
            var venta = facade.CreateFacturaRetail(factura, null, vuelto.VueltoEfectivoEnMonedaFactura, 0);
            Console.WriteLine("Venta: {0} (id {1}), total {2:0.00}, vuelto en efectivo {3:0.00}, vuelto en vale {4:0.00}",
                venta.Item2.Nombre, venta.Item2.IDDocumento, venta.Item2.TotalFinalIVAIncl, venta.Item1.VueltoEfectivoEnMonedaFactura,
                venta.Item1.VueltoValeEnMonedaFactura);

            // The closing count is built fresh after the sale, and its values are edited before
            // saving.
            var arqueo = facade.CreateNewArqueoCaja(TipoArqueo.Cierre);
            foreach (var valor in arqueo.Valores)
            {
                // Each counted amount is set to its theoretical one, so the closing count declares
                // exactly what the system expects for every value.
                valor.MontoReal = valor.MontoTeorico;
                Console.WriteLine("Cierre: {0}, teorico {1:0.00}, real {2:0.00}", valor.Nombre, valor.MontoTeorico, valor.MontoReal);
            }
            var cierre = facade.SaveArqueoCaja(arqueo, true);
            Console.WriteLine("Cierre: arqueo {0} de la caja {1}, ventas {2:0.00}, diferencia {3:0.00}, caja abierta: {4}",
                cierre.IDArqueoCaja, cierre.IDCaja, cierre.TotalVentasML, cierre.MontoDiferencia, facade.IsCajaDelPOSAbierta());

            using (var ctx = new MileLioEntities())
            {
                // Single throws unless exactly one movement type has the code REMESA.
                var remesa = ctx.EmptyTipoMovimientoCajaSet.Single(x => x.Codigo == "REMESA");
                // Only remittance movements linked to the opening count are listed, matched
                // through IDArqueoApertura.
                foreach (var mov in ctx.EmptyMovimientoCajaSet.Where(x => x.IDArqueoApertura == apertura.IDArqueoCaja && x.IDTipoMovimientoCaja == remesa.IDTipoMovimientoCaja))
                    Console.WriteLine("Remesa: {0:0.00} {1} ({2})", mov.Monto, mov.Moneda.Nombre, mov.Descripcion);
            }
        }

        // Como la arma el POS: el SKU leido, su precio en la lista de precios, el IVA del producto y un pago en efectivo
        private static Factura CreateFactura(BranchFacade facade, string codigoBarras, decimal cantidad, decimal efectivo)
        {
            // The navigation chains read below, such as sku.SKU.Producto and
            // sku.ProductoEmpresa.Impuesto, are read while this one context is still open.
            using (var ctx = new MileLioEntities())
            {
                var tipoDoc = facade.GetTipoDocumentoDefaultForFacturacion().TipoDocumento;
                var moneda = ctx.EmptyMonedaSet.Single(x => x.IDMoneda == facade.Empresa.IDMonedaLocal);
                // Prices always come from the price list with id 1.
                var listaPrecio = ctx.EmptyListaPrecioSet.Single(x => x.IDListaPrecio == 1);
                // The SKU is found through any of its barcodes; Single throws if the barcode is
                // unknown or belongs to several SKUs.
                var sku = ctx.EmptySKUEmpresaSet.Single(x => x.CodigosBarras.Any(c => c.Codigo == codigoBarras));
                // The result holds one pair per SKU that has a price, converted into the local
                // currency; Single throws if this SKU has none in the list.
                var precio = new ProductoCommonMgr(ctx, facade.CallerUser, facade.Empresa, facade.Sucursal)
                    .GetPreciosSKUsEmpresaForSales(new List<long> { sku.IDSKUEmpresa }, null, moneda, listaPrecio, facade.Sucursal).Single().Value;
                var medioPago = ctx.EmptyTipoMedioPagoSet.First(x => x.tMedioPago == (long)TipoMPago.Efectivo);

                // ValorCotizacion is 1 because the invoice is in the company's local currency.
                var factura = new Factura
                {
                    TipoDocumento = tipoDoc,
                    IDTipoDocumento = tipoDoc.IDTipoDocumento,
                    Moneda = moneda,
                    IDMoneda = moneda.IDMoneda,
                    IDListaPrecio = listaPrecio.IDListaPrecio,
                    IDImpuestoIVA = facade.Empresa.IDImpuestoIVA,
                    IDVendedor = facade.CallerUser.IDUsuario,
                    ValorCotizacion = 1
                };
                // Unit price and list price are equal, so the line starts with no discount, and
                // the tax rate is copied from the product's tax.
                factura.Lineas.Add(new FacturaLinea
                {
                    SKUEmpresa = sku,
                    IDSKUEmpresa = sku.IDSKUEmpresa,
                    Cantidad = cantidad,
                    PrecioUnitario = precio,
                    PrecioUnitarioLista = precio,
                    IDImpuestoIVA = sku.ProductoEmpresa.IDImpuesto,
                    Impuesto = sku.ProductoEmpresa.Impuesto.Tasa,
                    TextoLinea = sku.SKU.Producto.Nombre + " " + sku.SKU.Talle.Nombre
                });
                // Totals come from the lines alone with recalcularLineas true, and are computed
                // before the payment is added.
                new FacturacionCommonMgr(ctx, facade.CallerUser, facade.Empresa, facade.Sucursal).CalculateFacturaTotals(factura, true);
                // Monto is the cash handed over, not the invoice total, so it can exceed
                // TotalFinalIVAIncl.
                factura.MediosPago.Add(new FacturaMedioPago
                {
                    TipoMedioPago = medioPago,
                    IDTipoMedioPago = medioPago.IDTipoMedioPago,
                    Moneda = moneda,
                    IDMoneda = moneda.IDMoneda,
                    Monto = efectivo
                });
                return factura;
            }
        }
    }
}
