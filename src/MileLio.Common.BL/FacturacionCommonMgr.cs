/*
 * Invoicing helpers that run on the manager's context: exchange rates, the last cash count of a
 * box, invoice lookups, line text from a template and invoice totals. CalculateFacturaTotals fills
 * the money fields of a Factura from its lines, and PromocionesCommonMgr calls it again after
 * changing line discounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class FacturacionCommonMgr : BLManager
    {
        public FacturacionCommonMgr(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
            : base(context, usuario, empresa, sucursal)
        {
        }

        /// <summary>
        /// The local currency of the branch's company gets a synthetic, unsaved rate of 1 for
        /// buying and selling; any other currency takes its latest stored rate dated on or before
        /// fecha, and with none a BusinessException names the currency and date.
        /// </summary>
        public MonedaCotizacion GetCotizacionMoneda(EntityID<Sucursal> sucursal, EntityID<Moneda> moneda, DateTime fecha)
        {
            var idMonedaLocal = Context.EmptySucursalSet.Where(x => x.IDSucursal == sucursal.ID).Select(x => x.Empresa.IDMonedaLocal).First();
            if (idMonedaLocal == moneda.ID)
                return new MonedaCotizacion { IDMoneda = moneda.ID, Fecha = fecha, Compra = 1, Venta = 1 };
            var cotizacion = Context.EmptyMonedaCotizacionSet.Where(x => x.IDMoneda == moneda.ID && x.Fecha <= fecha)
                .OrderByDescending(x => x.Fecha).FirstOrDefault();
            if (cotizacion == null)
                throw new BusinessException(StringUtils.FormatString(Messages.Cotizacion_NoDefinida,
                    Context.EmptyMonedaSet.Where(x => x.IDMoneda == moneda.ID).Select(x => x.Nombre).FirstOrDefault(), fecha.ToShortDateString()));
            return cotizacion;
        }

        /// <summary>
        /// Latest count of the box at or before fecha, with date ties going to the higher id; a
        /// null tipoArqueo accepts any type, and null comes back when there is none.
        /// </summary>
        public ArqueoCaja GetUltimoArqueoCajaAntesDeFecha(TipoArqueo? tipoArqueo, EntityID<Caja> caja, DateTime fecha)
        {
            return Context.EmptyArqueoCajaSet
                .Where(x => x.IDCaja == caja.ID && x.Fecha <= fecha && (!tipoArqueo.HasValue || x.TipoArqueo == tipoArqueo.Value))
                .OrderByDescending(x => x.Fecha).ThenByDescending(x => x.IDArqueoCaja).FirstOrDefault();
        }

        public Factura GetFactura(EntityID<Factura> facturaID)
        {
            var factura = Context.EmptyFacturaSet.FirstOrDefault(x => x.IDDocumento == facturaID.ID);
            if (factura == null)
                throw new EntityNotFoundException(typeof(Factura), facturaID.ID);
            return factura;
        }

        /// <summary>
        /// Suspended invoices of this manager's branch for the given POS, document type and
        /// currency, newest first.
        /// </summary>
        public List<FacturaSelectionData> GetFacturasForReaundacion(TipoDocumento tipoDocumento, Moneda moneda, POS pos)
        {
            return Context.EmptyFacturaSet
                .Where(x => x.Suspendida && x.IDSucursal == Sucursal.IDSucursal && x.IDPOS == pos.IDPOS && x.IDTipoDocumento == tipoDocumento.IDTipoDocumento && x.IDMoneda == moneda.IDMoneda)
                .OrderByDescending(x => x.FechaDocumento)
                .Select(x => new FacturaSelectionData
                {
                    ID = x.IDDocumento,
                    Nombre = x.Nombre,
                    FechaDocumento = x.FechaDocumento,
                    Cliente = x.Cliente != null ? x.Cliente.FullNombre : null,
                    Total = x.TotalFinalIVAIncl
                }).ToList();
        }

        public string CreateTextoLineaFactura(FacturaLinea linea, string plantilla)
        {
            // Uses the line's loaded SKU when present, else loads it by IDSKUEmpresa; a missing
            // size or quality replaces its placeholder with empty text.
            var sku = linea.SKUEmpresa ?? Context.EmptySKUEmpresaSet.First(x => x.IDSKUEmpresa == linea.IDSKUEmpresa);
            return plantilla.Replace("{CODIGO}", sku.ProductoEmpresa.Codigo)
                .Replace("{DESCRIPCION}", sku.SKU.Producto.Nombre)
                .Replace("{TALLE}", sku.SKU.Talle != null ? sku.SKU.Talle.Nombre : "")
                .Replace("{CALIDAD}", sku.Calidad != null ? sku.Calidad.Nombre : "");
        }

        /// <summary>
        /// With recalcularLineas each TotalLinea is rebuilt from quantity, price, line discount
        /// percent and promotion discount; otherwise the stored TotalLinea is used. Example: 2 x
        /// 100, 10% line discount, 5 of promotion, no invoice discount, 22% tax gives TotalLinea
        /// 175, Monto 175, TotalImpuestos 38.50, TotalDescuentosSinIVA 25, TotalDescuentos 30.50
        /// and TotalFinalIVAIncl 213.50 plus Recargo.
        /// </summary>
        public void CalculateFacturaTotals(Factura factura, bool recalcularLineas)
        {
            decimal neto = 0, bruto = 0, impuestos = 0, descuentos = 0;
            foreach (var linea in factura.Lineas)
            {
                var precioLinea = linea.Cantidad * linea.PrecioUnitario;
                if (recalcularLineas)
                    linea.TotalLinea = Math.Round(precioLinea * (1 - linea.Descuento / 100) - linea.DescuentoPromoReglas, 2);
                // The invoice discount percent and the tax rate apply per line, but only the sums
                // are rounded, below.
                var netoLinea = linea.TotalLinea * (1 - factura.Descuento / 100);
                var tasa = linea.EsExento ? 0 : linea.Impuesto / 100;
                neto += netoLinea;
                bruto += precioLinea;
                impuestos += netoLinea * tasa;
                descuentos += (precioLinea - netoLinea) * (1 + tasa);
            }
            factura.Monto = Math.Round(neto, 2);
            factura.TotalImpuestos = Math.Round(impuestos, 2);
            factura.TotalDescuentosSinIVA = Math.Round(bruto - neto, 2);
            factura.TotalDescuentos = Math.Round(descuentos, 2);
            factura.DescuentoTotalPromoReglasSinIVA = factura.Lineas.Sum(x => x.DescuentoPromoReglas);
            factura.TotalArticulos = factura.Lineas.Sum(x => x.Cantidad);
            factura.TotalFinalIVAIncl = factura.Monto + factura.TotalImpuestos + factura.Recargo;
        }
    }
}
