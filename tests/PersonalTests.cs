/*
 * Tests employee and miscellaneous facade features. These cover employee exceptions filtered by
 * employee, type and date range, and clock-in and clock-out records. They also cover gadgets
 * registered per POS and saved per user and page, branch sales goals, and replication progress.
 * Dates are fixed offsets from one reference day, so filter ranges can be traced by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;
using MileLio.Entities;
using Xunit;

namespace MileLio.Branch.BL.Tests
{
    // El gadget del POS (los gadgets son plug-ins de la aplicacion que usa la biblioteca)
    public class GadgetVentasPOS : IGadget
    {
        /// <summary>
        /// The gadget tests expect an instance of this class for a gadget saved with ImplGadget 1,
        /// the value returned here.
        /// </summary>
        public long IDImplementacion { get { return 1; } }
    }

    public class PersonalTests : BranchTestBase
    {
        /// <summary>
        /// Every date in these tests is this day plus an offset in days or hours.
        /// </summary>
        private static readonly DateTime Dia = new DateTime(2026, 12, 10);

        /// <summary>
        /// desde and hasta are day offsets from Dia, and a null hasta saves an open-ended
        /// exception. The saved entity is returned so that tests can use its ID.
        /// </summary>
        private SucursalEmpleadosVar Excepcion(long empleado, long tipo, int desde, int? hasta)
        {
            return Facade.SaveExcepcionEmpleado(Id<Empleado>(empleado), Id<TipoEmpleado>(tipo), Dia.AddDays(desde), hasta.HasValue ? Dia.AddDays(hasta.Value) : (DateTime?)null, "Cubre");
        }

        [Fact]
        public void GetExcepcionesEmpleado()
        {
            var a = Excepcion(22, 2, 0, 5).ID;
            var b = Excepcion(22, 3, 10, null).ID;
            var c = Excepcion(23, 1, -10, -1).ID;
            Func<long?, long?, int?, int?, long[]> get = (emp, tipo, desde, hasta) => Facade.GetExcepcionesEmpleado(emp.HasValue ? Id<Empleado>(emp.Value) : null,
                tipo.HasValue ? Id<TipoEmpleado>(tipo.Value) : null, desde.HasValue ? Dia.AddDays(desde.Value) : (DateTime?)null,
                hasta.HasValue ? Dia.AddDays(hasta.Value) : (DateTime?)null).Select(x => x.ID).ToArray();
            // With no filter, results are ordered by start: c starts at −10, a at 0 and b at 10.
            Assert.Equal(new[] { c, a, b }, get(null, null, null, null));
            Assert.Equal(new[] { a, b }, get(22, null, null, null));
            Assert.Equal(new[] { b }, get(null, 3, null, null));
            // The range 0..0 falls inside a (0..5) and before b (starts at 10). c ended at −1, so
            // only a matches.
            Assert.Equal(new[] { a }, get(null, null, 0, 0));
            // The range 3..100 overlaps a (ends at 5) and b (open from 10), so matching is by
            // overlap, not containment.
            Assert.Equal(new[] { a, b }, get(null, null, 3, 100));
            // Exceptions are scoped to the caller's branch, so a facade on branch 2 sees none.
            Assert.Empty(Ingresar("cajero2", 2, 3).GetExcepcionesEmpleado(null, null, null, null));
        }

        [Fact]
        public void DeleteExcepcionEmpleado()
        {
            var a = Excepcion(22, 2, 0, 5);
            var b = Excepcion(23, 1, 0, 5);
            Facade.DeleteExcepcionEmpleado(a);
            Assert.Equal(b.ID, Db().EmptySucursalEmpleadosVarSet.Single().ID);
        }

        [Fact]
        public void SaveEmpleado()
        {
            var e = Db().ClienteSet.OfType<Empleado>().First();
            // Saving an employee from this application always throws a programming-error exception
            // with this fixed text.
            Assert.Equal("No se puede llamar guardar un Empleado en esta aplicación", Assert.Throws<ErrorDeProgramacionException>(() => Facade.SaveEmpleado(e)).Message);
        }

        [Fact]
        public void SaveEntradaSalida()
        {
            Facade.SaveEntradaSalida(Id<Usuario>(2), Dia.AddHours(9));
            Facade.SaveEntradaSalida(Id<Usuario>(2), Dia.AddHours(13));
            Facade.SaveEntradaSalida(Id<Usuario>(3), Dia.AddHours(14));
            Facade.SaveEntradaSalida(Id<Usuario>(2), Dia.AddHours(14));
            // The in/out flag alternates per user. User 2 enters at 9 and leaves at 13. User 3's
            // first record at 14 is an entry, and user 2's next record at 14 is an entry again.
            // Each row gets branch 1 from the facade.
            Assert.Equal(new[] { "2 1 09 True", "2 1 13 False", "3 1 14 True", "2 1 14 True" },
                Db().EmptyEntradaSalidaSet.OrderBy(x => x.IDEntradaSalida).ToList().Select(x => x.IDUsuario + " " + x.IDSucursal + " " + x.FechaHora.ToString("HH") + " " + x.Entrada).ToArray());
        }

        [Fact]
        public void GetUltimosRegistrosEntradaSalida()
        {
            // Hours are saved out of order on purpose. The result must come back sorted by time,
            // newest first, and cut to ten records, so 8 and 9 drop out.
            foreach (var h in new[] { 8, 20, 12, 9, 10, 11, 13, 14, 15, 16, 17, 18 })
                Facade.SaveEntradaSalida(Id<Usuario>(2), Dia.AddHours(h));
            // Another user's later record must not appear in user 2's list.
            Facade.SaveEntradaSalida(Id<Usuario>(3), Dia.AddHours(21));
            Assert.Equal(new[] { 20, 18, 17, 16, 15, 14, 13, 12, 11, 10 },
                Facade.GetUltimosRegistrosEntradaSalida(Id<Usuario>(2)).Select(x => x.FechaHora.Hour).ToArray());
        }

        private static void RegistrarGadget(long pos)
        {
            using (var ctx = Db())
            {
                // Registers an implementation-1 BRANCH gadget on the given POS. The using block
                // disposes the context after saving.
                ctx.ApplyChanges(new Gadget { Tipo = GadgetType.BRANCH, IDPOS = pos, ImplGadget = 1 });
                ctx.SaveChanges();
            }
        }

        [Fact]
        public void GetAllAvailableGadgets()
        {
            Assert.Empty(Facade.GetAllAvailableGadgets());
            RegistrarGadget(2);
            // A gadget on POS 2 isn't available to a facade on POS 1.
            Assert.Empty(Facade.GetAllAvailableGadgets());
            RegistrarGadget(1);
            Assert.IsType<GadgetVentasPOS>(Assert.Single(Facade.GetAllAvailableGadgets()));
        }

        [Fact]
        public void GetGadget()
        {
            RegistrarGadget(1);
            Assert.IsType<GadgetVentasPOS>(Facade.GetGadget(1));
            Assert.Null(Facade.GetGadget(2));
            // The same user on POS 2 gets null, so lookups go by the facade's POS.
            Assert.Null(Ingresar("cajero", 1, 2).GetGadget(1));
        }

        [Fact]
        public void SaveUserGadget()
        {
            Facade.SaveUserGadget(new GadgetUsuario { ImplGadget = 1, Pagina = 1 });
            Facade.SaveUserGadget(new GadgetUsuario { ImplGadget = 1, Pagina = 2 });
            Ingresar("vendedor", 1, 1).SaveUserGadget(new GadgetUsuario { ImplGadget = 1, Pagina = 1 });
            var g = Assert.Single(Facade.GetUserGadgets(1));
            // Saving fills IDUsuario with the caller (1) and sets the type to BRANCH. Vendedor's
            // page-1 gadget isn't returned for cajero.
            Assert.Equal(new object[] { 1L, GadgetType.BRANCH, 1L }, new object[] { g.IDUsuario, g.Tipo, g.ImplGadget });
            Assert.Single(Facade.GetUserGadgets(2));
            Assert.Empty(Facade.GetUserGadgets(3));
        }

        [Fact]
        public void GetObjetivosActualesSucursal()
        {
            AbrirCaja();
            Facade.CreateFacturaRetail(NuevaFactura(1, new[] { new long[] { 1, 2 } }, new[] { 2m, 1, 1220 }), null, 0, 0);
            Facade.CreateFacturaRetail(NuevaFactura(2, new[] { new long[] { 4, 1 } }, new[] { 2m, 1, 880 }), null, 0, 0);
            var usd = NuevaFactura(1, new[] { new long[] { 3, 1 } }, new[] { 2m, 1, 1830 });
            Facade.CreateFacturaRetail(usd, null, 0, 0);
            using (var ctx = Db())
            {
                // The third invoice is moved to yesterday, into currency 2, with a total of 100.
                // It then counts toward the sales goal but not toward today's goal.
                var f = ctx.EmptyFacturaSet.OrderBy(x => x.IDDocumento).Last();
                f.StartTracking();
                f.FechaDocumento = DateTime.Today.AddDays(-1);
                f.IDMoneda = 2;
                f.TotalFinalIVAIncl = 100;
                ctx.ApplyChanges(f);
                ctx.SaveChanges();
            }
            Facade.SuspenderFactura(NuevaFactura(1, new[] { new long[] { 3, 1 } }));
            var gadgets = new GadgetBranchFacade(Facade.CallerUser, Facade.Sucursal, Facade.Pos);
            // The two sold amounts differ by 4000, which is 100 in currency 2 at the rate of 40
            // that the sales tests use for that currency.
            Assert.Equal(new[] { "Objetivo de ventas 1000000 4340", "Objetivo diario 20000 340" },
                gadgets.GetObjetivosActualesSucursal(true).Select(x => x.Descripcion + " " + x.MontoObjetivo + " " + x.MontoVendido.ToString("0.##")).ToArray());
            // With false, the daily goal is left out and only the sales goal remains.
            Assert.Equal("Objetivo de ventas", Assert.Single(gadgets.GetObjetivosActualesSucursal(false)).Descripcion);
        }

        [Fact]
        public void InvokeReplicationSyncAgent()
        {
            var estados = new List<string>();
            Facade.InvokeReplicationSyncAgent((s, e) => estados.Add(e.PercentCompleted + " " + e.Message), true);
            // Progress is reported through the callback in four steps: 0, 33, 66 and 100.
            Assert.Equal(new[] { "0 Conectando a localhost", "33 Subiendo cambios de MileLioSucursal1", "66 Bajando cambios de MileLioCentral",
                "100 Sincronización de MileLioSucursales completa" }, estados);
            // After the sync, the last session reports Succeeded and the same final message the
            // callback got.
            var s = Facade.GetLastMergeSessionStatus();
            Assert.Equal("Succeeded Sincronización de MileLioSucursales completa", s.Status + " " + s.LastMessage);
        }
    }
}
