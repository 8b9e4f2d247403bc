/*
 * Checks printing and credit card handling through the branch facade. It covers exchange tickets,
 * card vouchers, report previews, the credit validator built from parameters, BIN lookups and card
 * payments. Printed output is checked by reading the text file named after the printer. The Vender
 * and VenderConTarjeta helpers open the cash box and then sell. Vender prints the sale only when
 * asked, so tests can work with either a printed or a temporary invoice.
 */
using System;
using System.IO;
using System.Linq;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.CreditValidation.MOC;
using MileLio.CreditValidation.TransAct;
using MileLio.Entities;
using Xunit;

namespace MileLio.Branch.BL.Tests
{
    public class ImpresionTests : BranchTestBase
    {
        private static string[] Impreso(string impresora)
        {
            // Reads the file written for the named printer, adding .txt. Tests delete the file
            // beforehand so it holds only the output of the call under test.
            return File.ReadAllLines(impresora + ".txt");
        }

        private Factura Vender(bool imprimir, params decimal[] pago)
        {
            AbrirCaja();
            // Sells two lines, pairs {1, 2} and {4, 1}, with the payment triples passed in and no
            // change. Printing is optional, so a temporary invoice can be tested.
            var f = Facade.CreateFacturaRetail(NuevaFactura(1, new[] { new long[] { 1, 2 }, new long[] { 4, 1 } }, pago), null, 0, 0).Item2;
            if (imprimir)
                using (var ctx = Db())
                    Facade.PrintFactura(ctx, f.ID, Facade.Pos.GetEntityID(), false);
            return f;
        }

        [Fact]
        public void ImprimirTicketCambio()
        {
            var f = Vender(true, 2, 1, 2100);
            File.Delete("TicketsPOS1.txt");
            // Each invoice line gets its own five-line ticket, which gives two tickets for the 2 x
            // 500 and 1 x 800 lines.
            Facade.ImprimirTicketCambio(f.GetEntityID(), true);
            Assert.Equal(new[] { "MILELIO", "TICKET DE CAMBIO", "2 x 500", "Plazo para cambios: 30 dias", "Presente este ticket",
                "MILELIO", "TICKET DE CAMBIO", "1 x 800", "Plazo para cambios: 30 dias", "Presente este ticket" }, Impreso("TicketsPOS1"));
        }

        [Fact]
        public void ImprimirTicketCambio_Errores()
        {
            var temporal = Vender(false, 2, 1, 2100);
            // An unprinted sale is refused as temporary.
            Assert.Equal(Messages.Impresion_TicketCambio_FacturaTemporal, Error(() => Facade.ImprimirTicketCambio(temporal.GetEntityID(), false)));
            Facade.SuspenderFactura(NuevaFactura(1, new[] { new long[] { 1, 1 } }));
            // Reads the only suspended invoice in the database, which the previous line just
            // created.
            var suspendida = Db().EmptyFacturaSet.Single(x => x.Suspendida).GetEntityID();
            Assert.Equal(Messages.Impresion_TicketCambio_FacturaSuspendida, Error(() => Facade.ImprimirTicketCambio(suspendida, false)));
        }

        [Fact]
        public void ImprimirVoucherTC()
        {
            var mp = new FacturaMedioPago { Monto = 610, TarjetaCreditoNumero = "4509XXXXXXXX1234", TarjetaCreditoAutorizacion = "A123" };
            File.Delete("TicketsPOS1.txt");
            // The voucher prints the card number, authorization and amount of the payment. The
            // Factura passed in is empty.
            Facade.ImprimirVoucherTC(new Factura(), mp);
            Assert.Equal(new[] { "Tarjeta: 4509XXXXXXXX1234", "Autorizacion: A123", "Monto: 610" }, Impreso("TicketsPOS1"));
            // The facade from Ingresar fails to load its customized print, and its message refers
            // to print 99.
            Assert.Equal("Error al cargar la impresión customizada: 99. Actualice las extensiones y reinicie la aplicación.\nSi el error persiste comuníquese con soporte",
                Error(() => Ingresar("cajero", 1, 2).ImprimirVoucherTC(new Factura(), mp)));
        }

        [Fact]
        public void DocumentPrintPreview()
        {
            var f = Vender(true, 2, 1, 2100);
            var rep = Facade.DocumentPrintPreview(f);
            Assert.Equal("<XtraReport Name=\"Factura\" />", rep.Layout);
            // The preview uses the stored layout, with the invoice itself as the only data source
            // item.
            Assert.Same(f, ((System.Collections.IList)rep.DataSource)[0]);
            var nc = new Factura { TipoDocumento = Db().EmptyTipoDocumentoSet.Single(x => x.IDTipoDocumento == 2) };
            // Document type 2 has no report, so the error names the document type.
            Assert.Equal(string.Format(ExceptionsMsgs.DocumentoPrintPreview_ReportNotConfigured, "Nota de crédito"),
                Error(() => Facade.DocumentPrintPreview(nc)));
        }

        [Fact]
        public void CreateCreditValidator()
        {
            // Passing true builds the TransAct wrapper. Its configuration collects the printer,
            // branch, server and connection settings, plus the flags that allow changing amount,
            // plan and operation.
            var v = Assert.IsType<TransActWrapper>(Facade.CreateCreditValidator(true));
            var c = v.Config;
            Assert.Equal(new object[] { "TicketsPOS1", "Centro", "211234560018", "Av. 18 de Julio 1234, Montevideo - Tel: 2901 1234", "MILELIO", "SUC01", "POS01",
                "localhost", "ValidacionTC/conexion.xml", true, true, false },
                new object[] { c.NombreImpresora, c.NombreComercio, c.NroRegistroImpositivo, c.DirTelImpresion, c.Empresa, c.Sucursal, c.Caja,
                    c.DireccionIPServidorCentral, c.RutaArchivoConexion, c.ModificarMonto, c.ModificarPlan, c.ModificarOperacion });
            // Setting parameter 6 to MOC_CREDIT_VALIDATOR switches the factory to the MOC
            // validator, which does not allow changing the amount.
            SetParametro(6, "MOC_CREDIT_VALIDATOR");
            Assert.False(Assert.IsType<MOCCreditValidator>(Facade.CreateCreditValidator()).Config.ModificarMonto);
        }

        [Fact]
        public void CreateCreditValidator_ParametrosSinConfigurar()
        {
            SetParametro(6, null);
            Assert.Equal(string.Format(ExceptionsMsgs.ParameterNotConfigured, "VALIDADOR_TX_CREDITO"), Error(() => Facade.CreateCreditValidator()));
            // With both parameters cleared, the message names the server parameter. The check on
            // parameter 7 therefore runs before the one on parameter 6.
            SetParametro(7, null);
            Assert.Equal(string.Format(ExceptionsMsgs.ParameterNotConfigured, "SERVER_SWITCH_FINANCIERO"), Error(() => Facade.CreateCreditValidator()));
        }

        [Fact]
        public void CheckBINTarjeta()
        {
            // Turns each lookup into "bank/card", or null when no prefix matches.
            Func<string, string> bin = b => { var x = Facade.CheckBINTarjeta(b, null); return x == null ? null : x.Banco.IDBanco + "/" + x.TarjetaCredito.IDTarjetaCredito; };
            // The two 4509 numbers map to different banks, and 601112 matches nothing.
            Assert.Equal(new[] { "1/1", "2/1", null }, new[] { bin("450912"), bin("450995"), bin("601112") });
        }

        [Fact]
        public void SaveIdentificacionTarjetaBanco()
        {
            Facade.SaveIdentificacionTarjetaBanco(Id<Banco>(2), Id<TarjetaCredito>(2), Id<Pais>(1), "6011", 16);
            // Prefix 4509 is saved again with length 19. The table ends with 4 rows, and a 450912
            // lookup then reports that length.
            Facade.SaveIdentificacionTarjetaBanco(Id<Banco>(2), Id<TarjetaCredito>(2), Id<Pais>(1), "4509", 19);
            var x = Facade.CheckBINTarjeta("601112", null);
            Assert.Equal("2/2/16", x.Banco.IDBanco + "/" + x.TarjetaCredito.IDTarjetaCredito + "/" + x.LargoNumero);
            Assert.Equal(4, Db().EmptyIdentificacionTarjetaBancoSet.Count());
            Assert.Equal(19, Facade.CheckBINTarjeta("450912", null).LargoNumero);
        }

        private FacturaMedioPago VenderConTarjeta()
        {
            AbrirCaja();
            // Pays 10 with type 2 and 600 with card type 3. The card details go on the second
            // payment before the sale is saved.
            var factura = NuevaFactura(1, new[] { new long[] { 1, 1 } }, new[] { 2m, 1, 10 }, new[] { 3m, 1, 600 });
            var mp = factura.MediosPago[1];
            mp.TarjetaCreditoIDPlanPagos = 2;
            mp.TarjetaCreditoNroTicket = "T-77";
            mp.TarjetaCreditoNumero = "4509XXXXXXXX1234";
            // Returns the saved card payment, picked by payment type 3.
            return Facade.CreateFacturaRetail(factura, null, 0, 0).Item2.MediosPago.Single(x => x.IDTipoMedioPago == 3);
        }

        [Fact]
        public void GetMedioPagoTarjetaCredito()
        {
            var mp = VenderConTarjeta();
            Assert.Equal("4509XXXXXXXX1234", Facade.GetMedioPagoTarjetaCredito(mp.GetEntityID()).TarjetaCreditoNumero);
            var efectivo = Db().EmptyFacturaMedioPagoSet.Single(x => x.IDTipoMedioPago == 2).GetEntityID();
            // A cash payment ID is not accepted as a card payment and throws
            // EntityNotFoundException.
            Assert.Throws<EntityNotFoundException>(() => Facade.GetMedioPagoTarjetaCredito(efectivo));
        }

        [Fact]
        public void SearchMedioPagoTC()
        {
            var mp = VenderConTarjeta();
            // Finds the card payment by ticket number. An unknown ticket, or a lookup through the
            // facade Ingresar returns, gives null.
            Assert.Equal(mp.ID, Facade.SearchMedioPagoTC("T-77").ID);
            Assert.Null(Facade.SearchMedioPagoTC("T-78"));
            Assert.Null(Ingresar("cajero2", 2, 3).SearchMedioPagoTC("T-77"));
        }

        [Fact]
        public void GetFechaCobroMedioPagoTarjeta()
        {
            var mp = new FacturaMedioPago { TarjetaCreditoIDPlanPagos = 2, Factura = new Factura { FechaDocumento = new DateTime(2026, 12, 1, 18, 30, 0) } };
            // With plan 2, an invoice from the first of a month in the evening is collected on the
            // first of the month three months later, with the time dropped.
            Assert.Equal(new DateTime(2027, 3, 1), Facade.GetFechaCobroMedioPagoTarjeta(mp));
            // With plan 1 and no invoice attached, the collection date is 30 days from today.
            Assert.Equal(DateTime.Today.AddDays(30), Facade.GetFechaCobroMedioPagoTarjeta(new FacturaMedioPago { TarjetaCreditoIDPlanPagos = 1 }));
        }

        [Fact]
        public void SetMPTarjetaCreditoDevuleto()
        {
            var mp = VenderConTarjeta();
            Facade.SetMPTarjetaCreditoDevuleto(mp.GetEntityID());
            // Marking the payment as returned stores the current date, and the comparison ignores
            // the time part.
            Assert.Equal(DateTime.Today, Db().EmptyFacturaMedioPagoSet.Single(x => x.IDFacturaMediopago == mp.ID).TarjetaCreditoFechaDevuelto.Value.Date);
        }
    }
}
