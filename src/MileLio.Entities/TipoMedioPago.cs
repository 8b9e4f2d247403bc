/*
 * A named payment type whose raw tMedioPago number is read as the TipoMPago enum, with per-company
 * settings in TiposMediosPagoEmpresa.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MileLio.Commons.Utils;

namespace MileLio.Entities
{
    public class TipoMedioPago : EntityBase<TipoMedioPago>
    {
        [Key]
        public long IDTipoMedioPago { get; set; }
        public string Nombre { get; set; }
        public long tMedioPago { get; set; }
        /// <summary>
        /// A plain cast: a number with no matching TipoMPago member still converts without error.
        /// </summary>
        public TipoMPago TipoMPago => (TipoMPago)tMedioPago;
        public List<TipoMedioPagoEmpresa> TiposMediosPagoEmpresa { get; set; } = new List<TipoMedioPagoEmpresa>();
    }
}
