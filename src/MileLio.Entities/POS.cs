/*
 * Point-of-sale entity within a Sucursal. It has a number and description, an optional background
 * image, optional accumulating and default cash registers, and a CodigoValidacionTC string.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class POS : EntityBase<POS>
    {
        public POS()
        {
        }
        /// <summary>
        /// Sets only the description and the key, so every other member keeps its default,
        /// including IDSucursal 0.
        /// </summary>
        public POS(string descripcion, long id)
        {
            Descripcion = descripcion;
            IDPOS = id;
        }
        [Key]
        public long IDPOS { get; set; }
        public string Descripcion { get; set; }
        public int Numero { get; set; }
        public long IDSucursal { get; set; }
        public Sucursal Sucursal { get; set; }
        public long? IDImagenFondo { get; set; }
        public Imagen ImagenFondo { get; set; }
        public long? IDCajaAcumula { get; set; }
        public Caja CajaAcumula { get; set; }
        public long? IDCajaDefault { get; set; }
        public string CodigoValidacionTC { get; set; }
    }
}
