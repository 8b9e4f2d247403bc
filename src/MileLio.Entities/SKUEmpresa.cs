/*
 * Ties a SKU to one ProductoEmpresa, with an optional Calidad, an optional sales-unit key without
 * navigation, an EsSaldo flag and its barcodes, which start as an empty list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class SKUEmpresa : EntityBase<SKUEmpresa>
    {
        [Key]
        public long IDSKUEmpresa { get; set; }
        public long IDProductoEmpresa { get; set; }
        public ProductoEmpresa ProductoEmpresa { get; set; }
        public long IDSKU { get; set; }
        public SKU SKU { get; set; }
        public long? IDCalidad { get; set; }
        public Calidad Calidad { get; set; }
        public long? IDUnidadVentas { get; set; }
        public bool EsSaldo { get; set; }
        public List<CodigoBarras> CodigosBarras { get; set; } = new List<CodigoBarras>();
    }
}
