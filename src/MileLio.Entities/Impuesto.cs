/*
 * Tax entity holding a decimal Tasa under its IDImpuesto key.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Impuesto : EntityBase<Impuesto>
    {
        [Key]
        public long IDImpuesto { get; set; }
        public decimal Tasa { get; set; }
    }
}
