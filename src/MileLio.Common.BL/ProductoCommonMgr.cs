/*
 * Prices SKUs for sale: it picks each SKU's current price in a price list and converts it between
 * currencies through the rates from FacturacionCommonMgr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class ProductoCommonMgr : BLManager
    {
        public ProductoCommonMgr(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
            : base(context, usuario, empresa, sucursal)
        {
        }

        /// <summary>
        /// Same currency returns the amount untouched; otherwise both currencies' current rates are
        /// read and the amount becomes monto times origin rate over target rate, Compra by default
        /// or Venta when invertirValoresCompraVenta is set. E.g. 100 in a currency with Compra 40
        /// into local currency (rate 1) gives 4000. A null sucursal means this manager's branch.
        /// </summary>
        public decimal ConvertPrecio(decimal monto, EntityID<Moneda> monedaOrigen, EntityID<Moneda> monedaDestino, bool invertirValoresCompraVenta = false, EntityID<Sucursal> sucursal = null)
        {
            if (monedaOrigen.ID == monedaDestino.ID)
                return monto;
            var facMgr = new FacturacionCommonMgr(Context, CallerUser, Empresa, Sucursal);
            var idSucursal = sucursal ?? Sucursal.GetEntityID();
            var origen = facMgr.GetCotizacionMoneda(idSucursal, monedaOrigen, DateTime.Now);
            var destino = facMgr.GetCotizacionMoneda(idSucursal, monedaDestino, DateTime.Now);
            if (invertirValoresCompraVenta)
                return monto * origen.Venta / destino.Venta;
            return monto * origen.Compra / destino.Compra;
        }

        /// <summary>
        /// Per SKU the price with the latest VigenciaDesde on or before fecha, or now when fecha is
        /// null, wins; SKUs with no such price are absent from the result.
        /// </summary>
        public List<KeyValuePair<long, decimal>> GetPreciosSKUsEmpresaForSales(List<long> skus, DateTime? fecha, Moneda moneda, ListaPrecio listaPrecio, Sucursal sucursal)
        {
            var dia = fecha ?? DateTime.Now;
            var precios = Context.EmptyPrecioSKUSet
                .Where(x => x.IDListaPrecio == listaPrecio.IDListaPrecio && skus.Contains(x.IDSKUEmpresa) && x.VigenciaDesde <= dia)
                .GroupBy(x => x.IDSKUEmpresa)
                .Select(g => g.OrderByDescending(x => x.VigenciaDesde).First())
                .ToList();
            return precios.Select(x => new KeyValuePair<long, decimal>(x.IDSKUEmpresa,
                ConvertPrecio(x.Precio, new EntityID<Moneda>(listaPrecio.IDMoneda), moneda.GetEntityID(), false, sucursal.GetEntityID()))).ToList();
        }
    }
}
