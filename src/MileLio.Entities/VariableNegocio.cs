/*
 * Per-company record valid from VigenciaDesde to an optional VigenciaHasta, with no other data
 * here.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class VariableNegocio : EntityBase<VariableNegocio>
    {
        [Key]
        public long IDVariableNegocio { get; set; }
        public long IDEmpresa { get; set; }
        public DateTime VigenciaDesde { get; set; }
        public DateTime? VigenciaHasta { get; set; }
    }
}
