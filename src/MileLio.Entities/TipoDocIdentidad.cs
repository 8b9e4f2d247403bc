/*
 * An entity holding only its key, IDTipoDocIdentidad.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class TipoDocIdentidad : EntityBase<TipoDocIdentidad>
    {
        [Key]
        public long IDTipoDocIdentidad { get; set; }
    }
}
