/*
 * A cash movement type with a Codigo, a flag for system-internal use and an int tSigno.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class TipoMovimientoCaja : EntityBase<TipoMovimientoCaja>
    {
        [Key]
        public long IDTipoMovimientoCaja { get; set; }
        public string Codigo { get; set; }
        public bool InternoSistema { get; set; }
        public int tSigno { get; set; }
    }
}
