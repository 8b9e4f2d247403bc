/*
 * One entry in a Parametro's list of allowed values; ParametroInst.GetLOV picks the entry whose
 * Codigo equals its stored value.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class ParametroLOV : EntityBase<ParametroLOV>
    {
        [Key]
        public long IDParametroLOV { get; set; }
        public long IDParametro { get; set; }
        public Parametro Parametro { get; set; }
        public string Codigo { get; set; }
        public string Valor { get; set; }
    }
}
