/*
 * A named card type with two conversion rates, one each way between ML and points, stored
 * separately so neither has to be the other's inverse.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class TarjetaFidelizacion : EntityBase<TarjetaFidelizacion>
    {
        [Key]
        public long IDTarjetaFidelizacion { get; set; }
        public string Nombre { get; set; }
        public decimal TasaConversionMLPuntos { get; set; }
        public decimal TasaConversionPuntosML { get; set; }
    }
}
