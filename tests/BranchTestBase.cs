/*
 * Base for the branch business-logic tests. Every test restores the branch data file into the
 * in-memory store named by the connection string and logs in as the cashier; parallel runs are
 * disabled because that store is shared. Helpers open fresh contexts, log in other users, set
 * branch parameters, open the till and build unsaved invoices priced the way the POS prices them.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Linq;
using MileLio.Common.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using MileLio.Entities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MileLio.Branch.BL.Tests
{
    // Each test starts from the branch's data file, logged in as the cashier of POS 1 of branch 1
    public abstract class BranchTestBase
    {
        // Remera M (500 + 22%) y libro (800 + 10%): 610 + 880 = 1490
        protected static readonly long[][] DosLineas = { new long[] { 1, 1 }, new long[] { 4, 1 } };

        protected BranchFacade Facade { get; private set; }

        protected BranchTestBase()
        {
            // xUnit builds a new instance for each test, so each test starts from a fresh restore.
            InMemoryDatabase.Restore("name=MileLioEntities", AppContext.BaseDirectory + "Data/BranchData.json");
            Facade = Ingresar("cajero", 1, 1);
        }

        protected static BranchFacade Ingresar(string usuario, long sucursal, long pos)
        {
            // Every test user shares this password; a second facade lets a test act as another
            // user, branch or POS.
            return new BranchFacade(usuario, "1234", new EntityID<Sucursal>(sucursal), new EntityID<POS>(pos));
        }

        protected static MileLioEntities Db()
        {
            return new MileLioEntities();
        }

        protected static EntityID<T> Id<T>(long id) { return new EntityID<T>(id); }

        protected static string Error(Action a)
        {
            // Assert.Throws matches the exact type, so a subclass of BusinessException, or any
            // other exception, fails the test instead of returning a message.
            return Assert.Throws<BusinessException>(a).Message;
        }

        // Valor de un parametro de la sucursal; null lo deja sin configurar
        protected static void SetParametro(long idInst, string valor)
        {
            using (var ctx = Db())
            {
                // Single throws when the row is missing; null deletes the row rather than storing
                // an empty value.
                var p = ctx.EmptyParametroInstSet.Single(x => x.IDParametroInst == idInst);
                if (valor == null)
                    ctx.DeleteObject(p);
                else
                {
                    p.StartTracking();
                    p.ValorPrimitivo = valor;
                    ctx.ApplyChanges(p);
                }
                // One SaveChanges covers either the delete or the update.
                ctx.SaveChanges();
            }
        }

        protected ArqueoCaja AbrirCaja()
        {
            // Saves the opening template as built; every value is 0, as SaveArqueoCaja_Apertura
            // shows.
            return Facade.SaveArqueoCaja(Facade.CreateNewArqueoCaja(TipoArqueo.Apertura), false);
        }

        // Una factura como la arma el POS: lineas (SKU, cantidad) a precio de lista con su IVA, y los pagos (tipo de medio de pago, moneda, monto)
        protected Factura NuevaFactura(long idTipoDocumento, long[][] lineas, params decimal[][] pagos)
        {
            using (var ctx = Db())
            {
                // Everything is read through one context, which is disposed on return; the invoice
                // keeps the loaded entities and is never saved here.
                var moneda = ctx.EmptyMonedaSet.Single(x => x.IDMoneda == Facade.Empresa.IDMonedaLocal);
                var tipoDoc = ctx.EmptyTipoDocumentoSet.Single(x => x.IDTipoDocumento == idTipoDocumento);
                var factura = new Factura { TipoDocumento = tipoDoc, IDTipoDocumento = tipoDoc.IDTipoDocumento, Moneda = moneda, IDMoneda = moneda.IDMoneda,
                    IDListaPrecio = 1, IDImpuestoIVA = Facade.Empresa.IDImpuestoIVA, IDVendedor = Facade.CallerUser.IDUsuario, ValorCotizacion = 1 };
                // Prices come from price list 1 in the local currency, keyed by SKU ID. Each line
                // uses that price as both its unit price and its list price, with its product's
                // tax rate.
                var precios = new ProductoCommonMgr(ctx, Facade.CallerUser, Facade.Empresa, Facade.Sucursal).GetPreciosSKUsEmpresaForSales(
                    lineas.Select(x => x[0]).ToList(), null, moneda, ctx.EmptyListaPrecioSet.Single(x => x.IDListaPrecio == 1), Facade.Sucursal).ToList();
                foreach (var l in lineas)
                {
                    var sku = ctx.EmptySKUEmpresaSet.Single(x => x.IDSKUEmpresa == l[0]);
                    var precio = precios.Single(x => x.Key == l[0]).Value;
                    factura.Lineas.Add(new FacturaLinea { SKUEmpresa = sku, IDSKUEmpresa = sku.IDSKUEmpresa, Cantidad = l[1], PrecioUnitario = precio,
                        PrecioUnitarioLista = precio, IDImpuestoIVA = sku.ProductoEmpresa.IDImpuesto, Impuesto = sku.ProductoEmpresa.Impuesto.Tasa });
                }
                // Totals come from the lines alone; the payments added afterwards are not compared
                // with them here.
                new FacturacionCommonMgr(ctx, Facade.CallerUser, Facade.Empresa, Facade.Sucursal).CalculateFacturaTotals(factura, true);
                foreach (var p in pagos)
                {
                    // Each payment is {payment type, currency, amount}, and the first two values
                    // are cast to IDs; {2m, 1m, 3500m} is 3500 of type 2 in currency 1. Passing no
                    // payments leaves the invoice unpaid, as for the suspended one.
                    var tipo = ctx.EmptyTipoMedioPagoSet.Single(x => x.IDTipoMedioPago == (long)p[0]);
                    var monedaPago = ctx.EmptyMonedaSet.Single(x => x.IDMoneda == (long)p[1]);
                    factura.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = tipo, IDTipoMedioPago = tipo.IDTipoMedioPago, Moneda = monedaPago,
                        IDMoneda = monedaPago.IDMoneda, Monto = p[2] });
                }
                return factura;
            }
        }
    }
}
