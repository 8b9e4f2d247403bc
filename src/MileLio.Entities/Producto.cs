/*
 * A named product with the ValorCategoria values that describe it; ValoresCategoria starts as an
 * empty list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Producto : EntityBase<Producto>
    {
        [Key]
        public long IDProducto { get; set; }
        public string Nombre { get; set; }
        public List<ValorCategoria> ValoresCategoria { get; set; } = new List<ValorCategoria>();
    }
}
