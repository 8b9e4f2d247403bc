/*
 * Parameter with a code, a default value as text, and a ParametroLOV list that starts empty, so it
 * stays non-null until reassigned.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Parametro : EntityBase<Parametro>
    {
        [Key]
        public long IDParametro { get; set; }
        public string Codigo { get; set; }
        public string ValorDefault { get; set; }
        public List<ParametroLOV> ValoresLOV { get; set; } = new List<ParametroLOV>();
    }
}
