/*
 * Entity keyed by IDDatosEmpresa with a list of DatosEmpresaDireccion that starts empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class DatosEmpresa : EntityBase<DatosEmpresa>
    {
        [Key]
        public long IDDatosEmpresa { get; set; }
        public List<DatosEmpresaDireccion> Direcciones { get; set; } = new List<DatosEmpresaDireccion>();
    }
}
