/*
 * Outcome of a sale: change in the invoice currency split into cash and voucher, loyalty card,
 * points earned and the change voucher.
 */
using MileLio.Entities;

namespace MileLio.Common.BL.ParamObjects
{
    public class ReturnFacturacion
    {
        public decimal VueltoEfectivoEnMonedaFactura { get; set; }
        public decimal VueltoValeEnMonedaFactura { get; set; }
        public string TarjetaFidelizacion { get; set; }
        public decimal PuntosGenerados { get; set; }
        public Vale ValeVuelto { get; set; }
    }
}
