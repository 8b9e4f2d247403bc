/*
 * Holds UltimoNumero per point of sale, document type and series. It is a plain long with no logic
 * here to advance it.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class FormularioNumerador : EntityBase<FormularioNumerador>
    {
        [Key]
        public long IDFormularioNumerador { get; set; }
        public long IDPOS { get; set; }
        public long IDTipoDocumento { get; set; }
        public TipoDocumento TipoDocumento { get; set; }
        public string Serie { get; set; }
        public long UltimoNumero { get; set; }
    }
}
