/*
 * Entity keyed by IDCalidad with a display Nombre.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Calidad : EntityBase<Calidad>
    {
        [Key]
        public long IDCalidad { get; set; }
        public string Nombre { get; set; }
    }
}
