/*
 * Settings per point of sale and document type: two boolean flags, optional ImplImprimible and
 * report layout IDs, and the system printer name, model, serial number and port as text.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class MapeoImpresora : EntityBase<MapeoImpresora>
    {
        [Key]
        public long IDMapeoImpresora { get; set; }
        public long IDPOS { get; set; }
        public long IDTipoDocumento { get; set; }
        public bool IsImpresionCustomizada { get; set; }
        public bool IsImpresionReporte { get; set; }
        public long? ImplImprimible { get; set; }
        public long? IDReporteLayout { get; set; }
        public string NombreImpresoraSistema { get; set; }
        public string ModeloImpresora { get; set; }
        public string NumeroSerieImpresora { get; set; }
        public string PuertoImpresora { get; set; }
    }
}
