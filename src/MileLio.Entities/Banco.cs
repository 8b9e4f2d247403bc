/*
 * Entity keyed by IDBanco with a long IDPais.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Banco : EntityBase<Banco>
    {
        [Key]
        public long IDBanco { get; set; }
        public long IDPais { get; set; }
    }
}
