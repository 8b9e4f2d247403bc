/*
 * An order record, optionally linked to a VendedorMayorista through a nullable key.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Pedido : EntityBase<Pedido>
    {
        [Key]
        public long IDPedido { get; set; }
        public long? IDVendedorMayorista { get; set; }
        public VendedorMayorista VendedorMayorista { get; set; }
    }
}
