/*
 * Loads one invoice by its document ID and fills in the related data that invoicing needs before
 * handing it back. It looks up the invoice, runs queries over the whole category and tax sets,
 * then loads a fixed list of navigation paths on the invoice. Next it sets the client's category
 * discount and price list through ClienteCommonMgr. Last it loads extra relations for each payment
 * medium, chosen by that medium's type. All steps share the manager's Context.
 */
using System.Linq;
using MileLio.Commons.Utils;
using System.Data.Objects;
using MileLio.Entities;
using MileLio.Commons;
using MileLio.Common.BL;


namespace MileLio.Branch.BL
{
    public partial class FacturacionMgr : BranchBLManager
    {
        internal Factura GetFacturaForFacturacion(EntityID<Factura> idFactura)
        {
            // A null id fails at once, before any query runs.
            if (idFactura==null) throw new System.ArgumentNullException("idFactura");
            // First throws if no invoice has this document ID, so callers get an exception rather
            // than null.
            Factura factura = Context.EmptyFacturaSet.First(x => x.IDDocumento == idFactura.ID);

            //cargo las propiedades necesarias
            Context.EmptyCategoriaProductoSet.ToList();
            // The returned lists are discarded; these calls only run the queries over all
            // categories and taxes through the context.
            Context.EmptyImpuestoSet.ToList();
            // Names every path the invoice needs, covering lines, payments, vouchers, shipping,
            // staff, client and promotions, in one call.
            Context.LoadPropertiesIfNull(factura, 
                x => x.Formularios,
                x => x.MediosPago[0].Cotizacion,
                x => x.MediosPago[0].Moneda, 
                x => x.MediosPago[0].TipoMedioPago, 
                x => x.TerminosPago[0].Moneda,
                x => x.TerminosPago[0].TerminoPago,
                x => x.ValeVendido.TipoDocumento,
                x => x.ValeVendido.Empresa,
                x => x.ValeAutoGenerado.TipoDocumento,
                x => x.ValeAutoGenerado.Empresa,
                x => x.Lineas[0].SKUEmpresa.ProductoEmpresa,
                x => x.Lineas[0].SKUEmpresa.CodigosBarras,
                x => x.Lineas[0].SKUEmpresa.SKU.Talle,
                x => x.Lineas[0].SKUEmpresa.SKU.Valores,
                x => x.Lineas[0].SKUEmpresa.SKU.Producto.ValoresCategoria,
                x => x.Lineas[0].SKUEmpresa.Calidad,
                x => x.ListaPrecio,
                x => x.EnvioVenta.DireccionEnvio,
                x => x.EnvioVenta.DireccionFacturacion,
                x => x.Vendedor.Foto,
                x => x.Cajero,
                x => x.FidelizacionCliente.TarjetaFidelizacion,
                x => x.Moneda,
                x => x.ImpuestoIVA,
                x => x.Empresa,
                x => x.Cliente.CategoriaCliente.ListaPrecio,
                x => x.Cliente.CategoriaCliente.Sucursales[0].ListaPrecio,
                x => x.PromocionesAplicadas[0].Promocion,
                x => x.Lineas[0].PromocionesAplicadas[0].Promocion);

            // An invoice without a client skips the category discount and price list lookups.
            if (factura.Cliente!=null)
            {
                // Each value comes from its own ClienteCommonMgr instance, both built from
                // CategoriaClienteReal with the same context, user, company and branch.
                factura.Cliente.CategoriaClienteRetailDescuento = new Common.BL.ClienteCommonMgr(Context, CallerUser, Empresa, Sucursal).GetDescuentoCategoriaCliente(factura.Cliente.CategoriaClienteReal);
                factura.Cliente.CategoriaClienteRetailListaPrecios = new Common.BL.ClienteCommonMgr(Context, CallerUser, Empresa, Sucursal).GetListaPreciosCategoriaCliente(factura.Cliente.CategoriaClienteReal);
            }

           
            if (factura.ClienteRetail!=null)
                Context.LoadPropertiesIfNull(factura.ClienteRetail, x=> x.TipoDocIdentidad);

            
            // Each payment medium loads only the relations of its own type; other types load
            // nothing more.
            foreach (FacturaMedioPago mp in factura.MediosPago)
            {
                switch (mp.TipoMPago)
                {
                        
                    case TipoMPago.ChequeTerceros:
                        Context.LoadPropertiesIfNull(mp, x => x.ChequeBanco);
                        break;
                    case TipoMPago.TarjetaCredito:
                        Context.LoadPropertiesIfNull(mp, x => x.TarjetaCreditoBanco,
                                                                  x => x.TarjetaCreditoPlanPagos,
                                                                  x => x.TarjetaCredtioPromocionFinanciera);
                        break;
                    case TipoMPago.TarjetaFidelizacion:
                        Context.LoadPropertiesIfNull(mp, x => x.TarjetaFidFidelizacionCliente);
                        break;
                    // A voucher gets its client and document type, then ValeTemp points to that
                    // same loaded Vale.
                    case TipoMPago.Vale:
                        Context.LoadPropertiesIfNull(mp, x => x.Vale.Cliente);
                        Context.LoadPropertiesIfNull(mp, x => x.Vale.TipoDocumento);
                        mp.ValeTemp = mp.Vale;
                        break;
                }
            }

            // Returns the entity fetched from the context, with everything above loaded.
            return factura;
        }

    }
}
