/*
 * Entity with two optional Direccion references. Each is a nullable ID plus a navigation, which
 * ForeignKeyOf matches through the "ID" prefix.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class EnvioVenta : EntityBase<EnvioVenta>
    {
        [Key]
        public long IDEnvioVenta { get; set; }
        public long? IDDireccionEnvio { get; set; }
        public Direccion DireccionEnvio { get; set; }
        public long? IDDireccionFacturacion { get; set; }
        public Direccion DireccionFacturacion { get; set; }
    }
}
