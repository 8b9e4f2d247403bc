/*
 * Series and number attached to a Documento. CloneGraph treats it as an owned child and sets
 * Documento and IDDocumento to the copy.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class FormularioDocumento : EntityBase<FormularioDocumento>
    {
        [Key]
        public long IDFormularioDocumento { get; set; }
        public long IDDocumento { get; set; }
        public Documento Documento { get; set; }
        public string Serie { get; set; }
        public long Numero { get; set; }
    }
}
