/*
 * A Documento with optional expiry, use and cancellation data; it counts as used once FechaUso is
 * set, whatever IDFacturaMedioPagoUso holds.
 */
using System;

namespace MileLio.Entities
{
    public class Vale : Documento
    {
        public DateTime? FechaVencimiento { get; set; }
        public DateTime? FechaUso { get; set; }
        public long? IDFacturaMedioPagoUso { get; set; }
        public FacturaMedioPago FacturaMedioPagoUso { get; set; }
        public bool Utilizado => FechaUso.HasValue;
        public DateTime? FechaCancelacion { get; set; }
        public string ComentariosCancelacion { get; set; }
    }
}
