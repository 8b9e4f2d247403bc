/*
 * Amount with a description and a Diario flag, set for one branch by IDSucursal over the range
 * from FechaDesde to FechaHasta.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class ObjetivoSucursal : EntityBase<ObjetivoSucursal>
    {
        [Key]
        public long IDObjetivoSucursal { get; set; }
        public long IDSucursal { get; set; }
        public string Descripcion { get; set; }
        public DateTime FechaDesde { get; set; }
        public DateTime FechaHasta { get; set; }
        public decimal Monto { get; set; }
        public bool Diario { get; set; }
    }
}
