/*
 * Register entity tied to a sucursal. It holds decimal ValeFaltante and ValeSobrante amounts and a
 * FondoFijo list that starts empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Caja : EntityBase<Caja>
    {
        [Key]
        public long IDCaja { get; set; }
        public long IDSucursal { get; set; }
        public decimal ValeFaltante { get; set; }
        public decimal ValeSobrante { get; set; }
        public List<FondoFijo> FondosFijos { get; set; } = new List<FondoFijo>();
    }
}
