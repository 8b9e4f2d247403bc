/*
 * Client category with a decimal Descuento, an optional ListaPrecio and per-sucursal rows in
 * Sucursales.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class CategoriaCliente : EntityBase<CategoriaCliente>
    {
        [Key]
        public long IDCategoriaCliente { get; set; }
        public decimal Descuento { get; set; }
        public long? IDListaPrecio { get; set; }
        public ListaPrecio ListaPrecio { get; set; }
        /// <summary>
        /// Starts as an empty list, so rows can be added to a new instance without a null check.
        /// </summary>
        public List<CategoriaClienteSucursal> Sucursales { get; set; } = new List<CategoriaClienteSucursal>();
    }
}
