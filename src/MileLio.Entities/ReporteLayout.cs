/*
 * Stores a report layout as raw bytes under its key.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class ReporteLayout : EntityBase<ReporteLayout>
    {
        [Key]
        public long IDReporteLayout { get; set; }
        public byte[] Layout { get; set; }
    }
}
