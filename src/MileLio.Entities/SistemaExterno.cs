/*
 * An entity holding only its key, IDSistemaExterno.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class SistemaExterno : EntityBase<SistemaExterno>
    {
        [Key]
        public long IDSistemaExterno { get; set; }
    }
}
