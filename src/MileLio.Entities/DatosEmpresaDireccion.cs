/*
 * Join entity linking one DatosEmpresa to one Direccion, each held both as a long ID and as a
 * navigation property.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class DatosEmpresaDireccion : EntityBase<DatosEmpresaDireccion>
    {
        [Key]
        public long IDDatosEmpresaDireccion { get; set; }
        public long IDDatosEmpresa { get; set; }
        public DatosEmpresa DatosEmpresa { get; set; }
        public long IDDireccion { get; set; }
        public Direccion Direccion { get; set; }
    }
}
