/*
 * Links its key to one required Empleado; Pedido refers to it through an optional key.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class VendedorMayorista : EntityBase<VendedorMayorista>
    {
        [Key]
        public long IDVendedorMayorista { get; set; }
        public long IDEmpleado { get; set; }
        public Empleado Empleado { get; set; }
    }
}
