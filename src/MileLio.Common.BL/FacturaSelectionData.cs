/*
 * Invoice pick-list row filled by GetFacturasForReaundacion: id, name, date, customer and total.
 */
using System;

namespace MileLio.Common.BL
{
    public class FacturaSelectionData
    {
        public long ID { get; set; }
        public string Nombre { get; set; }
        public DateTime FechaDocumento { get; set; }
        public string Cliente { get; set; }
        public decimal Total { get; set; }
    }
}
