/*
 * Settings of one TipoMedioPago for one company, by bare IDEmpresa key, holding the
 * RemesaAutomatica flag.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class TipoMedioPagoEmpresa : EntityBase<TipoMedioPagoEmpresa>
    {
        [Key]
        public long IDTipoMedioPagoEmpresa { get; set; }
        public long IDTipoMedioPago { get; set; }
        public TipoMedioPago TipoMedioPago { get; set; }
        public long IDEmpresa { get; set; }
        public bool RemesaAutomatica { get; set; }
    }
}
