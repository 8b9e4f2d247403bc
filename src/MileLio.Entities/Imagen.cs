/*
 * Entity holding only its IDImagen key; POS refers to one as ImagenFondo.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Imagen : EntityBase<Imagen>
    {
        [Key]
        public long IDImagen { get; set; }
    }
}
