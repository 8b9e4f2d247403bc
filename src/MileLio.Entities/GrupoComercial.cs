/*
 * Entity holding only its IDGrupoComercial key; Empresa references it optionally.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class GrupoComercial : EntityBase<GrupoComercial>
    {
        [Key]
        public long IDGrupoComercial { get; set; }
    }
}
