/*
 * Tests of the till workflow through BranchFacade: openings and closings, differences sent to
 * audit with their adjustment movements, manual movements and their reversal, currency and
 * payment-type swaps, remittances and deliveries. Rows are read back through a fresh context and
 * turned into short strings, so whole sequences compare in one assertion. The expected strings
 * show that payment type 2 is cash, 3 is credit card and 4 is vale, and that currency 1 is pesos
 * at rate 1 and currency 2 is dollars at rate 40.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MileLio.Common.BL;
using MileLio.Common.BL.ParamObjects;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;
using Xunit;

namespace MileLio.Branch.BL.Tests
{
    public class CajaTests : BranchTestBase
    {
        private static string N(decimal d)
        {
            // Uses the invariant culture with "0.##": 10.00 gives "10", 40 gives "40" and -30.05
            // gives "-30.05".
            return d.ToString("0.##", CultureInfo.InvariantCulture);
        }

        // tipo de movimiento:medio de pago:moneda:monto:cotizacion de los movimientos de una apertura
        private static string[] Movs(long apertura, long? tipo = null)
        {
            // Ordered by ID, so the strings come in creation order; a null tipo keeps every type.
            return Db().EmptyMovimientoCajaSet.Where(x => x.IDArqueoApertura == apertura && (tipo == null || x.IDTipoMovimientoCaja == tipo)).OrderBy(x => x.IDMovimientoCaja)
                .Select(x => x.IDTipoMovimientoCaja + ":" + x.IDTipoMedioPago + ":" + x.IDMoneda + ":" + N(x.Monto) + ":" + N(x.Cotizacion)).ToArray();
        }

        private MovimientoCaja Mov(long tipo, long medioPago, long moneda, decimal monto)
        {
            // Every movement made by this helper has description "Manual" and receipt "R-1", which
            // CreateMovimientoCajaManual checks.
            return Facade.CreateMovimientoCajaManual(new EntityID<TipoMovimientoCaja>(tipo), new EntityID<TipoMedioPago>(medioPago), new EntityID<Moneda>(moneda), null, monto, "Manual", "R-1");
        }

        private ArqueoCaja Cerrar(bool suspendidas = false)
        {
            var arqueo = Facade.CreateNewArqueoCaja(TipoArqueo.Cierre);
            // Counting exactly the theoretical amounts leaves no difference, so the close adds no
            // adjustment movement.
            arqueo.Valores.ForEach(x => x.MontoReal = x.MontoTeorico);
            return Facade.SaveArqueoCaja(arqueo, suspendidas);
        }

        private static string[] Valores(IEnumerable<ArqueoValorCajaDTO> valores)
        {
            // Sorted as strings so the assertions don't depend on the facade's order.
            return valores.Select(x => x.Nombre + ":" + N(x.MontoTeorico) + ":" + N(x.MontoReal)).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void SaveArqueoCaja_Apertura()
        {
            Assert.False(Facade.IsCajaDelPOSAbierta());
            var arqueo = Facade.CreateNewArqueoCaja(TipoArqueo.Apertura);
            Assert.Equal(1, arqueo.Caja.IDCaja);
            // POS 1 uses till 1, and the template has one zero row for each of cash, card and
            // vale, in pesos and in dollars.
            Assert.Equal(new[] { "Efectivo Dólares:0:0", "Efectivo Pesos:0:0", "Tarjeta de crédito Dólares:0:0", "Tarjeta de crédito Pesos:0:0", "Vale Dólares:0:0", "Vale Pesos:0:0" }, Valores(arqueo.Valores));
            var apertura = Facade.SaveArqueoCaja(arqueo, false);
            Assert.True(Facade.IsCajaDelPOSAbierta());
            // Being open is tracked per POS: a seller on POS 2 of the same branch still sees a
            // closed till.
            Assert.False(Ingresar("vendedor", 1, 2).IsCajaDelPOSAbierta());
            var a = Db().EmptyArqueoCajaSet.Single(x => x.IDArqueoCaja == apertura.IDArqueoCaja);
            Assert.Equal(new object[] { TipoArqueo.Apertura, 1L, 1L, 0m, EstadoAuditoria.SIN_DIFERENCIAS }, new object[] { a.TipoArqueo, a.IDCaja, a.IDUsuarioResponsable, a.MontoDiferencia, a.EstadoAuditoria });
            // Nothing counted against a theoretical 0 gives no difference, and so no adjustment
            // movement.
            Assert.Empty(Movs(a.IDArqueoCaja));
        }

        [Fact]
        public void AddValoresUltimoArqueoToNewArqueo_DiferenciaEnviadaAAuditar()
        {
            Assert.False(Facade.HayArqueosConDiferenciasNoAuditados());
            var arqueo = Facade.CreateNewArqueoCaja(TipoArqueo.Apertura);
            // The data file's last count becomes the real amounts, while the theoretical amounts
            // stay 0.
            Facade.AddValoresUltimoArqueoToNewArqueo(arqueo);
            Assert.Equal(6, arqueo.Valores.Count);
            Assert.Equal(new[] { "Efectivo Dólares:0:20", "Efectivo Pesos:0:500" }, Valores(arqueo.Valores.Where(x => x.MontoReal != 0)));
            var apertura = Facade.SaveArqueoCaja(arqueo, false);
            // Against a theoretical 0, 500 pesos plus 20 dollars is a difference of 500 + 20 × 40
            // = 1300 in local currency.
            Assert.Equal(1300, apertura.MontoDiferencia);
            var a = Db().EmptyArqueoCajaSet.Single(x => x.IDArqueoCaja == apertura.IDArqueoCaja);
            Assert.Equal(1300, a.MontoDiferencia);
            Assert.Equal(EstadoAuditoria.ENVIADO_A_AUDITAR, a.EstadoAuditoria);
            // Each difference becomes a type 3 movement in its own currency and at its own rate.
            Assert.Equal(new[] { "3:2:1:500:1", "3:2:2:20:40" }, Movs(a.IDArqueoCaja).OrderBy(x => x));
            Assert.Equal(string.Format(Messages.Notificacion_ArqueoCajaConDiferencias, TipoArqueo.Apertura, "Centro", 1300m), Db().CreateObjectSet<Notificacion>().Single().Mensaje);
            Assert.True(Facade.HayArqueosConDiferenciasNoAuditados());
            // The audit flag is scoped: a cashier of branch 2 on POS 3 sees no pending audits.
            Assert.False(Ingresar("cajero2", 2, 3).HayArqueosConDiferenciasNoAuditados());
            // The counted 500 and 20 become the theoretical amounts of the next close.
            Assert.Equal(new[] { "Efectivo Dólares:20:0", "Efectivo Pesos:500:0" }, Valores(Facade.CreateNewArqueoCaja(TipoArqueo.Cierre).Valores));
        }

        [Fact]
        public void SaveArqueoCaja_AperturaErrores()
        {
            var arqueo = Facade.CreateNewArqueoCaja(TipoArqueo.Apertura);
            arqueo.Valores[0].MontoReal = -1;
            // A rejected save leaves the till closed, so the same arqueo can be corrected and
            // saved again.
            Assert.Equal(ExceptionsMsgs.ArqueoCaja_ValoresNegativos, Error(() => Facade.SaveArqueoCaja(arqueo, false)));
            arqueo.Valores[0].MontoReal = 0;
            arqueo.Fecha = DateTime.Today.AddDays(-1);
            Assert.Equal(Messages.ArqueoCaja_AnteriorAHoy, Error(() => Facade.SaveArqueoCaja(arqueo, false)));
            Assert.False(Facade.IsCajaDelPOSAbierta());
            AbrirCaja();
            Assert.Equal(Messages.ArqueoCaja_CajaAlreadyAbierta, Error(() => AbrirCaja()));
            // 7 holds only if none of the three rejected saves stored an arqueo: the data file's
            // rows plus the one opening.
            Assert.Equal(7, Db().EmptyArqueoCajaSet.Count());
        }

        [Fact]
        public void SaveArqueoCaja_Cierre()
        {
            var apertura = AbrirCaja();
            // Sells two units of SKU 3, paid with 3500 in cash and 220 by card, in pesos; the
            // change that GetReturnFactura computes is passed as the cash returned.
            var venta = NuevaFactura(1, new[] { new long[] { 3, 2 } }, new[] { 2m, 1m, 3500m }, new[] { 3m, 1m, 220m });
            Facade.CreateFacturaRetail(venta, null, Facade.GetReturnFactura(venta, null).VueltoEfectivoEnMonedaFactura, 0);
            Facade.CreateFacturaRetail(NuevaFactura(2, new[] { new long[] { 1, 1 } }, new[] { 2m, 1m, 610m }), null, 0, 0);
            // Being unpaid, the suspended invoice adds no value to the close, but saving with true
            // names it in the comments.
            var suspendida = NuevaFactura(1, new[] { new long[] { 4, 1 } });
            Facade.SuspenderFactura(suspendida);
            var arqueo = Facade.CreateNewArqueoCaja(TipoArqueo.Cierre);
            Assert.Equal(apertura.IDArqueoCaja, arqueo.AperturaCaja.IDArqueoCaja);
            // Cash 2830 plus card 220 is the 3050 of TotalVentasML; unlike the opening template,
            // no zero rows appear.
            Assert.Equal(new[] { "Efectivo Pesos:2830:0", "Tarjeta de crédito Pesos:220:0" }, Valores(arqueo.Valores));
            // Cash pesos is counted 30 short: 2800 against 2830.
            arqueo.Valores.ForEach(x => x.MontoReal = x.MontoTeorico - (x.Nombre == "Efectivo Pesos" ? 30 : 0));
            arqueo.Comentarios = "Cierre";
            // Un valor que no es medio de pago (vales) con diferencia tolerada: no genera movimiento de caja
            arqueo.Valores.Insert(0, new ArqueoValorCajaDTO { TipoValorArqueo = TipoValorArqueo.ValeFaltante, Nombre = "Vales", Moneda = arqueo.Valores[0].Moneda, MontoReal = 10, MontoTeorico = 10.05m });
            var cierre = Facade.SaveArqueoCaja(arqueo, true);
            Assert.False(Facade.IsCajaDelPOSAbierta());
            var c = Db().EmptyArqueoCajaSet.Single(x => x.IDArqueoCaja == cierre.IDArqueoCaja);
            // The difference is −30 on cash plus 10 − 10.05 = −0.05 on the vale row, giving
            // −30.05; three rows are stored: cash, card and vale.
            Assert.Equal(new object[] { TipoArqueo.Cierre, apertura.IDArqueoCaja, 3050m, -30.05m, EstadoAuditoria.ENVIADO_A_AUDITAR, 3 },
                new object[] { c.TipoArqueo, c.IDAperturaCaja, c.TotalVentasML, c.MontoDiferencia, c.EstadoAuditoria, c.Valores.Count });
            // Only the cash shortfall produces a type 3 movement, of −30.
            Assert.Equal(new[] { "3:2:1:-30:1" }, Movs(apertura.IDArqueoCaja, 3));
            var nombre = Db().EmptyFacturaSet.Single(x => x.Suspendida).Nombre;
            Assert.Equal("Cierre" + Environment.NewLine + "Transacciones Confirmadas no Facturadas: " + nombre, c.Comentarios);
            var remesa = Db().EmptyMovimientoCajaSet.Single(x => x.IDTipoMovimientoCaja == 4);
            // The remittance takes 2300 of the 2800 counted, leaving 500 as the remittance tests
            // also do; the card amount is not remitted, as this is the only type 4 movement.
            Assert.Equal(new object[] { apertura.IDArqueoCaja, 2L, 1L, 2300m, "Efectivo Pesos | " + Messages.CierreCaja_MovimientosRemesaDesc },
                new object[] { remesa.IDArqueoApertura, remesa.IDTipoMedioPago, remesa.IDMoneda, remesa.Monto, remesa.Descripcion });
            // A closed till refuses both a second save of the close and building a new close.
            Assert.Equal(Messages.ArqueoCaja_CajaAlreadyCerrada, Error(() => Facade.SaveArqueoCaja(arqueo, false)));
            Assert.Equal(Messages.ArqueoCaja_CajaAlreadyCerrada, Error(() => Facade.CreateNewArqueoCaja(TipoArqueo.Cierre)));
            AbrirCaja();
            // The new opening has no counted value and no movement, so its close lists no rows.
            Assert.Empty(Facade.CreateNewArqueoCaja(TipoArqueo.Cierre).Valores);
        }

        [Fact]
        public void SaveArqueoCaja_CierreTransfiereSinRemesa()
        {
            SetParametro(1, ParametrosValues.TRANSF_SALDO_CIERRE_CAJA_Transfiere);
            var apertura = AbrirCaja();
            Mov(7, 2, 1, 800);
            Cerrar();
            // With the transfer setting, the close adds neither a remittance nor an adjustment, so
            // only the manual movement remains.
            Assert.Equal(new[] { "7:2:1:800:1" }, Movs(apertura.IDArqueoCaja));
        }

        [Fact]
        public void CreateMovimientoCajaManual()
        {
            var apertura = AbrirCaja();
            var mov = Mov(7, 2, 2, 10);
            Mov(8, 2, 1, 100);
            // The rate is stored on each movement: 40 for dollars and 1 for pesos.
            Assert.Equal(new[] { "7:2:2:10:40", "8:2:1:100:1" }, Movs(apertura.IDArqueoCaja));
            var m = Db().EmptyMovimientoCajaSet.Single(x => x.IDMovimientoCaja == mov.IDMovimientoCaja);
            Assert.Equal(new object[] { 1L, true, "Manual", "R-1" }, new object[] { m.IDCaja, m.Manual, m.Descripcion, m.NroComprobante });
        }

        [Fact]
        public void ExtornarMovimientoCaja()
        {
            var apertura = AbrirCaja();
            var mov = Mov(8, 2, 1, 100);
            Facade.ExtornarMovimientoCaja(mov.GetEntityID());
            // The reversal is a new movement with the amount negated and "(Extorno) " prefixed to
            // its description; cash pesos nets to 100 − 100 = 0 but still gets a row at close.
            Assert.Equal(new[] { "8:2:1:100:1", "8:2:1:-100:1" }, Movs(apertura.IDArqueoCaja));
            Assert.Equal("(Extorno) Manual", Db().EmptyMovimientoCajaSet.OrderBy(x => x.IDMovimientoCaja).Last().Descripcion);
            Assert.Equal(new[] { "Efectivo Pesos:0:0" }, Valores(Facade.CreateNewArqueoCaja(TipoArqueo.Cierre).Valores));
        }

        [Fact]
        public void MovimientoCaja_CajaCerrada()
        {
            // Before the opening, even a manual movement is refused.
            Assert.Equal(Messages.MovimientoCaja_CajaCerrada, Error(() => Mov(7, 2, 1, 100)));
            var apertura = AbrirCaja();
            var mov = Mov(7, 2, 1, 100);
            Cerrar();
            Assert.Equal(Messages.MovimientoCaja_CajaCerrada, Error(() => Facade.ExtornarMovimientoCaja(mov.GetEntityID())));
            Assert.Equal(Messages.MovimientoCaja_CajaCerrada, Error(() => Facade.CompensarMoneda(new EntityID<TipoMedioPago>(2), new EntityID<Moneda>(2), new EntityID<Moneda>(1), null, 10, "Cambio", null)));
            // Only the movement made while the till was open is stored.
            Assert.Single(Db().EmptyMovimientoCajaSet.Where(x => x.IDTipoMovimientoCaja == 7));
        }

        [Fact]
        public void CompensarMoneda()
        {
            var apertura = AbrirCaja();
            var movs = Facade.CompensarMoneda(new EntityID<TipoMedioPago>(2), new EntityID<Moneda>(2), new EntityID<Moneda>(1), null, 10, "Cambio", "C-1");
            // 10 dollars go out at rate 40 and 10 × 40 = 400 pesos come in, both as type 5 cash
            // movements.
            Assert.Equal(new[] { "5:2:2:-10:40", "5:2:1:400:1" }, Movs(apertura.IDArqueoCaja));
            Assert.NotNull(movs[0].BatchID);
            // Single over the whole table means both movements share one BatchID and the data file
            // holds no other BatchID value.
            Assert.Single(Db().EmptyMovimientoCajaSet.Select(x => x.BatchID).Distinct());
        }

        [Fact]
        public void CompensarMediosPago()
        {
            var apertura = AbrirCaja();
            List<CompensacionMedioPagoItem> items;
            using (var ctx = Db())
            {
                var efectivo = ctx.EmptyTipoMedioPagoSet.Single(x => x.IDTipoMedioPago == 2);
                items = new List<CompensacionMedioPagoItem>
                {
                    new CompensacionMedioPagoItem { Monto = 100, TipoMedioPago = efectivo, Moneda = ctx.EmptyMonedaSet.Single(x => x.IDMoneda == 1) },
                    new CompensacionMedioPagoItem { Monto = 10, TipoMedioPago = efectivo, Moneda = ctx.EmptyMonedaSet.Single(x => x.IDMoneda == 2) }
                };
            }
            // 500 pesos of card are swapped for 100 pesos plus 10 dollars in cash: 100 + 10 × 40 =
            // 500.
            Facade.CompensarMediosPago(new EntityID<TipoMedioPago>(3), new EntityID<Moneda>(1), null, 500, "Compensación", items);
            Assert.Equal(new[] { "6:3:1:-500:1", "6:2:1:100:1", "6:2:2:10:40" }, Movs(apertura.IDArqueoCaja));
            Assert.Single(Db().EmptyMovimientoCajaSet.Select(x => x.BatchID).Distinct());
            items[1].Monto = 5;
            // With 5 dollars the items are worth 100 + 200 = 300, not 500, so the swap is refused
            // and adds no movement.
            Assert.Equal(Messages.CompensacionMedioPago_MontoNoCoincide, Error(() => Facade.CompensarMediosPago(new EntityID<TipoMedioPago>(3), new EntityID<Moneda>(1), null, 500, "Compensación", items)));
            Assert.Equal(3, Movs(apertura.IDArqueoCaja).Length);
        }

        [Fact]
        public void GetValoresParaRemesa()
        {
            AbrirCaja();
            Mov(7, 2, 1, 800);
            Mov(7, 2, 2, 30);
            Mov(7, 3, 1, 200);
            Mov(7, 4, 1, 250);
            // Of 800 pesos and 30 dollars in cash, 300 and 10 are offered, holding back 500 and
            // 20. The card's 200 is not offered, the vale's 250 is offered whole, and theoretical
            // and real start equal.
            Assert.Equal(new[] { "Efectivo Dólares:10:10", "Efectivo Pesos:300:300", "Vale Pesos:250:250" }, Valores(Facade.GetValoresParaRemesa()));
            SetParametro(1, ParametrosValues.TRANSF_SALDO_CIERRE_CAJA_Todo_Efectivo);
            Assert.Equal(new[] { "Vale Pesos:250:250" }, Valores(Facade.GetValoresParaRemesa()));
            var cierre = Facade.CreateNewArqueoCaja(TipoArqueo.Cierre);
            cierre.Valores.ForEach(x => x.MontoReal = x.MontoTeorico);
            // An extra vale row whose real amount equals its theoretical amount still lets the
            // close succeed.
            cierre.Valores.Add(new ArqueoValorCajaDTO { TipoValorArqueo = TipoValorArqueo.ValeSobrante, Nombre = "Vales", Moneda = cierre.Valores[0].Moneda, MontoReal = 1, MontoTeorico = 1 });
            Facade.SaveArqueoCaja(cierre, false);
            Assert.False(Facade.IsCajaDelPOSAbierta());
        }

        [Fact]
        public void CreateMovimientosCajaRemesa()
        {
            var apertura = AbrirCaja();
            Mov(7, 2, 1, 800);
            Mov(7, 4, 1, 250);
            var valores = Facade.GetValoresParaRemesa();
            // Only 200 of the cash is sent; each value becomes a type 4 movement described by its
            // name and the given text.
            valores.Single(x => x.TipoMedioPago.IDTipoMedioPago == 2).MontoReal = 200;
            Facade.CreateMovimientosCajaRemesa(valores, "Envío");
            Assert.Equal(new[] { "4:2:1:200:1", "4:4:1:250:1" }, Movs(apertura.IDArqueoCaja, 4));
            Assert.Equal(new[] { "Efectivo Pesos | Envío", "Vale Pesos | Envío" }, Db().EmptyMovimientoCajaSet.Where(x => x.IDTipoMovimientoCaja == 4).Select(x => x.Descripcion));
            // 800 − 200 = 600 in cash remains, of which 100 is offered, holding back the same 500;
            // the vale was sent whole and no longer appears.
            Assert.Equal(new[] { "Efectivo Pesos:100:100" }, Valores(Facade.GetValoresParaRemesa()));
        }

        [Fact]
        public void SaveEntregasCajas()
        {
            AbrirCaja();
            var cierre = Cerrar();
            var fecha = DateTime.Today.AddHours(21);
            // Marks both the new close and the data file's arqueo 4 as delivered, with the same
            // date and comment.
            Facade.SaveEntregasCajas(new List<EntityID<ArqueoCaja>> { cierre.GetEntityID(), new EntityID<ArqueoCaja>(4) }, fecha, "Entregado a tesorería");
            var entregas = Db().EmptyArqueoCajaSet.Where(x => x.FechaEntrega == fecha && x.ComentariosEntrega == "Entregado a tesorería").Select(x => x.IDArqueoCaja);
            Assert.Equal(new[] { 4L, cierre.IDArqueoCaja }, entregas.OrderBy(x => x));
            // Arqueo 6 is refused with EntityNotFoundException, which Error cannot capture because
            // it expects exactly BusinessException.
            Assert.Throws<EntityNotFoundException>(() => Facade.SaveEntregasCajas(new List<EntityID<ArqueoCaja>> { Id<ArqueoCaja>(6) }, fecha, "Punta Carretas"));
        }
    }
}
