/*
 * Product category entity keyed by IDCategoriaProducto, with a Nombre.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class CategoriaProducto : EntityBase<CategoriaProducto>
    {
        [Key]
        public long IDCategoriaProducto { get; set; }
        public string Nombre { get; set; }
    }
}
