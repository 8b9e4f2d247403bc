/*
 * A Codigo and Valor text pair set for a Sucursal, optionally narrowed to one POS through a
 * nullable key.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class PropiedadSucursal : EntityBase<PropiedadSucursal>
    {
        [Key]
        public long IDPropiedadSucursal { get; set; }
        public string Codigo { get; set; }
        public string Valor { get; set; }
        public long IDSucursal { get; set; }
        public long? IDPOS { get; set; }
    }
}
