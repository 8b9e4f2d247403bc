/*
 * Currency entity with Codigo and Nombre; Empresa, ListaPrecio and the payment entities reference
 * it.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Moneda : EntityBase<Moneda>
    {
        [Key]
        public long IDMoneda { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
    }
}
