/*
 * Report row pairing a target amount with the amount sold over a date range, with a text
 * description.
 */
using System;

namespace MileLio.Server.BL.Model.ReportsDTO
{
    public class RptObjetivoSucursal
    {
        public string Descripcion { get; set; }
        public DateTime FechaDesde { get; set; }
        public DateTime FechaHasta { get; set; }
        public decimal MontoObjetivo { get; set; }
        public decimal MontoVendido { get; set; }
    }
}
