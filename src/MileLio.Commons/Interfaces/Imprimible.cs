/*
 * Printing contract identified by IDImplementacion. It prints exchange tickets and card vouchers
 * for an IFactura.
 */
using System.Collections.Generic;

namespace MileLio.Commons.Interfaces
{
    public interface Imprimible
    {
        long IDImplementacion { get; }
        /// <summary>
        /// The caller supplies the header and footer lines, and the printer is given by name,
        /// model, serial number and port.
        /// </summary>
        void PrintTicketCambio(IFactura factura, string nombreImpresora, bool imprimir1PorArticulo, List<string> lineasHeader, List<string> lineasFooter,
            string modeloImpresora, string numeroSerieImpresora, string puertoImpresora);
        void PrintVoucherTC(IFactura factura, IFacturaMedioPagoTC medioPagoTC, string nombreImpresora, string modeloImpresora, string numeroSerieImpresora,
            string puertoImpresora);
    }
}
