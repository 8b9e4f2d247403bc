/*
 * Stock movement of a quantity of one SKUEmpresa at a branch and location. It records the movement
 * type, responsible user, date, notes and an optional source Documento, which is the only
 * navigation property.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class MovimientoStock : EntityBase<MovimientoStock>
    {
        [Key]
        public long IDMovimientoStock { get; set; }
        public long IDTipoMovimiento { get; set; }
        public long IDSKUEmpresa { get; set; }
        public long IDSucursal { get; set; }
        public long IDUbicacion { get; set; }
        public long IDUsrResponsable { get; set; }
        public long? IDDocumento { get; set; }
        public Documento Documento { get; set; }
        public DateTime Fecha { get; set; }
        public decimal Cantidad { get; set; }
        public string Observaciones { get; set; }
    }
}
