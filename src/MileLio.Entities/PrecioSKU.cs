/*
 * A price for one SKUEmpresa in one price list, valid from VigenciaDesde; no end date is stored
 * here.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class PrecioSKU : EntityBase<PrecioSKU>
    {
        [Key]
        public long IDPrecioSKU { get; set; }
        public long IDListaPrecio { get; set; }
        public long IDSKUEmpresa { get; set; }
        public DateTime VigenciaDesde { get; set; }
        public decimal Precio { get; set; }
    }
}
