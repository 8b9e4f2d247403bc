// Stand-in for the POS printer drivers (device drivers that register as Imprimible implementations):
// what a printer is sent is written to a text file named after the printer, in the working folder.
// Compiled into the library (it implements the library's Imprimible), see src/MileLio.Branch.BL.csproj.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MileLio.Commons.Interfaces;

namespace MileLio.Branch.Printers
{
    public class ImpresoraTexto : Imprimible
    {
        public long IDImplementacion
        {
            get { return 1; }
        }

        public void PrintTicketCambio(IFactura factura, string nombreImpresora, bool imprimir1PorArticulo, List<string> lineasHeader, List<string> lineasFooter,
            string modeloImpresora, string numeroSerieImpresora, string puertoImpresora)
        {
            var tickets = imprimir1PorArticulo
                ? factura.LineasReales.Select(x => new[] { x }).ToList()
                : new List<IFacturaLinea[]> { factura.LineasReales.ToArray() };
            foreach (var lineas in tickets)
                Escribir(nombreImpresora, lineasHeader.Concat(lineas.Select(x => x.Cantidad + " x " + x.PrecioUnitario)).Concat(lineasFooter));
        }

        public void PrintVoucherTC(IFactura factura, IFacturaMedioPagoTC medioPagoTC, string nombreImpresora, string modeloImpresora, string numeroSerieImpresora,
            string puertoImpresora)
        {
            Escribir(nombreImpresora, new[] { "Tarjeta: " + medioPagoTC.TarjetaCreditoNumero, "Autorizacion: " + medioPagoTC.TarjetaCreditoAutorizacion, "Monto: " + medioPagoTC.Monto });
        }

        private static void Escribir(string nombreImpresora, IEnumerable<string> lineas)
        {
            File.AppendAllLines(nombreImpresora + ".txt", lineas);
        }
    }
}
