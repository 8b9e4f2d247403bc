/*
 * Employee modelled as a Cliente, with a branch, an employee type, an optional user link, a list
 * of areas, and monthly unit and amount limits with their remaining values.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace MileLio.Entities
{
    public class Empleado : Cliente
    {
        /// <summary>
        /// Lets ForeignKeyOf pair IDUsuario with User. Without it, the "ID" + name fallback would
        /// look for a missing "IDUser" property.
        /// </summary>
        [ForeignKey("User")]
        public long? IDUsuario { get; set; }
        public Usuario User { get; set; }
        public long IDSucursal { get; set; }
        public long IDTipoEmpleado { get; set; }
        public TipoEmpleado TipoEmpleado { get; set; }
        public decimal LimiteMesUnidades { get; set; }
        public decimal UnidadesRestantesMes { get; set; }
        public decimal LimiteMesMonto { get; set; }
        public decimal MontoRestanteMes { get; set; }
        public List<Area> Areas { get; set; } = new List<Area>();
    }
}
