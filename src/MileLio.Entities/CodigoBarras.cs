/*
 * Links a barcode string, Codigo, to one SKUEmpresa through IDSKUEmpresa.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class CodigoBarras : EntityBase<CodigoBarras>
    {
        [Key]
        public long IDCodigoBarras { get; set; }
        public long IDSKUEmpresa { get; set; }
        public SKUEmpresa SKUEmpresa { get; set; }
        public string Codigo { get; set; }
    }
}
