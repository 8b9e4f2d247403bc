/*
 * Assigns an employee to a Sucursal with a TipoEmpleado over a VigenciaDesde to optional
 * VigenciaHasta span, all through bare keys without navigation properties, plus free-text
 * comments.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class SucursalEmpleadosVar : EntityBase<SucursalEmpleadosVar>
    {
        [Key]
        public long IDSucursalEmpleadosVar { get; set; }
        public long IDSucursal { get; set; }
        public long IDEmpleado { get; set; }
        public long IDTipoEmpleado { get; set; }
        public DateTime VigenciaDesde { get; set; }
        public DateTime? VigenciaHasta { get; set; }
        public string Comentarios { get; set; }
    }
}
