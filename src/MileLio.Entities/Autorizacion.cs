/*
 * Entity keyed by IDAutorizacion that holds the long IDEntidad of another entity.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Autorizacion : EntityBase<Autorizacion>
    {
        [Key]
        public long IDAutorizacion { get; set; }
        public long IDEntidad { get; set; }
    }
}
