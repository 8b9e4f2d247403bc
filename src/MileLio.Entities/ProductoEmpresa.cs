/*
 * Links a company's own Codigo to a required Impuesto; IDEmpresa is a bare key with no navigation
 * property.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class ProductoEmpresa : EntityBase<ProductoEmpresa>
    {
        [Key]
        public long IDProductoEmpresa { get; set; }
        public long IDEmpresa { get; set; }
        public string Codigo { get; set; }
        public long IDImpuesto { get; set; }
        public Impuesto Impuesto { get; set; }
    }
}
