/*
 * A named value within one CategoriaProducto, attached to Producto and SKU through their lists.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class ValorCategoria : EntityBase<ValorCategoria>
    {
        [Key]
        public long IDValorCategoria { get; set; }
        public long IDCategoriaProducto { get; set; }
        public CategoriaProducto CategoriaProducto { get; set; }
        public string Nombre { get; set; }
    }
}
