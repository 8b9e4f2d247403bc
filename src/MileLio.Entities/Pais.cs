/*
 * Country entity holding only its IDPais key; Empresa and IdentificacionTarjetaBanco reference it
 * by ID.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Pais : EntityBase<Pais>
    {
        [Key]
        public long IDPais { get; set; }
    }
}
