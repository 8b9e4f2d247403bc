/*
 * Per-sucursal row of a CategoriaCliente that has its own optional ListaPrecio, separate from the
 * category's.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class CategoriaClienteSucursal : EntityBase<CategoriaClienteSucursal>
    {
        [Key]
        public long IDCategoriaClienteSucursal { get; set; }
        public long IDCategoriaCliente { get; set; }
        public CategoriaCliente CategoriaCliente { get; set; }
        public long IDSucursal { get; set; }
        /// <summary>
        /// Nullable, so a row may leave its price list unset.
        /// </summary>
        public long? IDListaPrecio { get; set; }
        public ListaPrecio ListaPrecio { get; set; }
    }
}
