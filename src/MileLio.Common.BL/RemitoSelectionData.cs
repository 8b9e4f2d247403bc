/*
 * Data holder for a remito selection row: its ID, name, optional send date, client name and
 * EstadoRemito state.
 */
using System;
using MileLio.Commons.Utils;

namespace MileLio.Common.BL
{
    public class RemitoSelectionData
    {
        public long ID { get; set; }
        public string Nombre { get; set; }
        public DateTime? FechaEnvio { get; set; }
        public string Cliente { get; set; }
        public EstadoRemito Estado { get; set; }
    }
}
