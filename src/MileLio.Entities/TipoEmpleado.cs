/*
 * An entity holding only its key, IDTipoEmpleado.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class TipoEmpleado : EntityBase<TipoEmpleado>
    {
        [Key]
        public long IDTipoEmpleado { get; set; }
    }
}
