/*
 * Invoice line linking a Factura to a SKUEmpresa, with quantity, prices, tax, discounts and
 * applied promotions. It also keeps PropertiesForRules, a string dictionary that is not persisted.
 * The two methods fill it from the product graph, and a missing link along SKUEmpresa yields a
 * null value rather than an exception.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using MileLio.Commons.Interfaces;

namespace MileLio.Entities
{
    public class FacturaLinea : EntityBase<FacturaLinea>, IFacturaLinea
    {
        [Key]
        public long IDFacturaLinea { get; set; }
        public long IDFactura { get; set; }
        public Factura Factura { get; set; }
        public long IDSKUEmpresa { get; set; }
        public SKUEmpresa SKUEmpresa { get; set; }
        public long? IDUnidadVenta { get; set; }
        public long? IDImpuestoIVA { get; set; }
        public decimal Impuesto { get; set; }
        public bool EsExento { get; set; }
        public decimal Cantidad { get; set; }
        public decimal PrecioUnitario { get; set; }
        public decimal PrecioUnitarioLista { get; set; }
        public bool PrecioManual { get; set; }
        public decimal Descuento { get; set; }
        public decimal DescuentoPromoReglas { get; set; }
        public decimal FactorPuntosGeneradosPromociones { get; set; }
        public decimal TotalLinea { get; set; }
        public bool EsSaldo { get; set; }
        public string TextoLinea { get; set; }
        public string Comentario { get; set; }
        public List<PromocionAplicada> PromocionesAplicadas { get; set; } = new List<PromocionAplicada>();
        [NotMapped]
        public List<Autorizacion> AutorizacionesPendientes { get; set; } = new List<Autorizacion>();
        [NotMapped]
        public Dictionary<string, string> PropertiesForRules { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Finds the value whose IDCategoriaProducto matches the category and stores its Nombre
        /// under the category's Nombre, overwriting any earlier entry. No match, or an unloaded
        /// SKUEmpresa, SKU or Producto, stores null. categoria must be non-null, and once Producto
        /// is loaded its ValoresCategoria must be too.
        /// </summary>
        public void SetValorCategoriaPropertiesForRules(CategoriaProducto categoria)
        {
            var valor = SKUEmpresa?.SKU?.Producto?.ValoresCategoria.FirstOrDefault(x => x.IDCategoriaProducto == categoria.IDCategoriaProducto);
            PropertiesForRules[categoria.Nombre] = valor?.Nombre;
        }
        /// <summary>
        /// Writes the fixed keys Codigo, Talle and Calidad, replacing any earlier values.
        /// </summary>
        public void AddPropiedadesProductoPropertiesForRules()
        {
            PropertiesForRules["Codigo"] = SKUEmpresa?.ProductoEmpresa?.Codigo;
            PropertiesForRules["Talle"] = SKUEmpresa?.SKU?.Talle?.Nombre;
            PropertiesForRules["Calidad"] = SKUEmpresa?.Calidad?.Nombre;
        }
    }
}
