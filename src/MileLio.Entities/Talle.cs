/*
 * A named record that SKU refers to through an optional key.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Talle : EntityBase<Talle>
    {
        [Key]
        public long IDTalle { get; set; }
        public string Nombre { get; set; }
    }
}
