/*
 * Dated Compra and Venta decimals for one currency, referenced by IDMoneda. FacturaMedioPago links
 * one through IDCotizacion.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class MonedaCotizacion : EntityBase<MonedaCotizacion>
    {
        [Key]
        public long IDMonedaCotizacion { get; set; }
        public long IDMoneda { get; set; }
        public DateTime Fecha { get; set; }
        public decimal Compra { get; set; }
        public decimal Venta { get; set; }
    }
}
