/*
 * Stores a Parametro's value as text, optionally per Empresa and Sucursal, and reads it back as a
 * list entry, a boolean or text.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace MileLio.Entities
{
    public class ParametroInst : EntityBase<ParametroInst>
    {
        [Key]
        public long IDParametroInst { get; set; }
        public long IDParametro { get; set; }
        public Parametro Parametro { get; set; }
        public long? IDEmpresa { get; set; }
        public long? IDSucursal { get; set; }
        public string ValorPrimitivo { get; set; }
        public ParametroLOV GetLOV()
        {
            // Needs Parametro and its ValoresLOV loaded; the match on Codigo is exact and
            // case-sensitive, and gives null when no entry matches.
            return Parametro.ValoresLOV.FirstOrDefault(x => x.Codigo == ValorPrimitivo);
        }
        public bool GetBoolean()
        {
            // Throws for any text other than true or false, letter case aside.
            return bool.Parse(ValorPrimitivo);
        }
        public string GetString()
        {
            return ValorPrimitivo;
        }
    }
}
