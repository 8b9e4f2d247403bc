/*
 * Price list entity tied to a currency by IDMoneda, with no navigation property.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class ListaPrecio : EntityBase<ListaPrecio>
    {
        [Key]
        public long IDListaPrecio { get; set; }
        public long IDMoneda { get; set; }
    }
}
