/*
 * Data holder for a vale selection row: ID, name, document date, amount with its currency name,
 * and used and cancelled flags.
 */
using System;

namespace MileLio.Common.BL
{
    public class ValeSelectionData
    {
        public long ID { get; set; }
        public string Nombre { get; set; }
        public DateTime FechaDocumento { get; set; }
        public decimal Monto { get; set; }
        public string Moneda { get; set; }
        public bool Utilizado { get; set; }
        public bool Cancelado { get; set; }
    }
}
