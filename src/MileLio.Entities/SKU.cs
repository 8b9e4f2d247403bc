/*
 * One variant of a Producto, with an optional Talle and its ValorCategoria values; Valores starts
 * as an empty list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class SKU : EntityBase<SKU>
    {
        [Key]
        public long IDSKU { get; set; }
        public long IDProducto { get; set; }
        public Producto Producto { get; set; }
        public long? IDTalle { get; set; }
        public Talle Talle { get; set; }
        public List<ValorCategoria> Valores { get; set; } = new List<ValorCategoria>();
    }
}
