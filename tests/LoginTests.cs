/*
 * Tests login and branch configuration on BranchFacade against a seeded database. Facade is the
 * base class's facade, logged in as cajero on branch 1 and POS 1. Ingresar opens further facades
 * for another user, branch or POS. Tests can be built by user name and password or by IDs, and the
 * static helpers check a branch and POS pair or list branches. Branch properties are read, where a
 * value set for one POS overrides the value set for the whole branch. Several tests write through
 * Db() first and then check what a facade reads back.
 */
using System;
using System.Linq;
using MileLio.Branch.BL;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;
using Xunit;

namespace MileLio.Branch.BL.Tests
{
    public class LoginTests : BranchTestBase
    {
        /// <summary>
        /// Passed to the static helpers, which take a connection name instead of going through a
        /// logged-in facade.
        /// </summary>
        private const string Cnx = "name=MileLioEntities";

        [Fact]
        public void Login()
        {
            Assert.Equal("cajero", Facade.CallerUser.NombreUsuario);
            Assert.Equal("Centro", Facade.Sucursal.Nombre);
            Assert.Equal(1, Facade.Empresa.IDEmpresa);
            Assert.Equal("Caja 1 Centro", Facade.Pos.Descripcion);
            Assert.Equal(1, Facade.Pos.CajaAcumula.IDCaja);
            // The returned facade's Pos.IDPOS is 3, so POS 3 belongs to branch 2; the error cases
            // below rely on this.
            var cajero2 = Ingresar("cajero2", 2, 3);
            Assert.Equal(3, cajero2.Pos.IDPOS);
            // Each successful login adds one LogIngreso row. Ordered by ID, the rows show the base
            // login first and cajero2's second.
            Assert.Equal(new[] { "cajero", "cajero2" }, Db().CreateObjectSet<LogIngreso>().OrderBy(x => x.IDLogIngreso).Select(x => x.NombreUsuario).ToArray());
        }

        [Fact]
        public void Login_Errores()
        {
            // A wrong password gives the same message as an unknown user, so the text alone can't
            // tell the two cases apart.
            Assert.Equal(Messages.Facade_UsuarioInvalido, Error(() => new BranchFacade("cajero", "4321", new EntityID<Sucursal>(1), new EntityID<POS>(1))));
            Assert.Equal(Messages.Facade_UsuarioInvalido, Error(() => Ingresar("nadie", 1, 1)));
            // Branch 99 doesn't exist, so the branch check fails before the POS is looked at.
            Assert.Equal(Messages.Facade_SucursalInvalida, Error(() => Ingresar("cajero", 99, 1)));
            // POS 3 exists but belongs to branch 2, so pairing it with branch 1 gives the POS
            // error.
            Assert.Equal(Messages.Facade_POSInvalido, Error(() => Ingresar("cajero", 1, 3)));
            Assert.Equal(string.Format(Messages.Login_UsuarioDeshabilitado, "inactivo"), Error(() => Ingresar("inactivo", 1, 1)));
            // Without an employee exception, cajero2 may sell only at its own branch.
            Assert.Equal(string.Format(Messages.Login_UsuarioNoVendeEnSucursal, "cajero2", "Centro"), Error(() => Ingresar("cajero2", 1, 1)));
            // Failed logins leave no log rows; only the base facade's row is present.
            Assert.Single(Db().CreateObjectSet<LogIngreso>());
            // An open-ended exception for employee 22 with type 1 starts now. After it, cajero2
            // can log in at Centro, which ties employee 22 to that user.
            Facade.SaveExcepcionEmpleado(new EntityID<Empleado>(22), new EntityID<TipoEmpleado>(1), DateTime.Now, null, "Refuerzo");
            Assert.Equal("Centro", Ingresar("cajero2", 1, 1).Sucursal.Nombre);
        }

        [Fact]
        public void LoginPorIDs()
        {
            // This overload receives no password and still resolves the user, branch, company and
            // POS.
            var f = new BranchFacade(new EntityID<Usuario>(2), new EntityID<Sucursal>(1), new EntityID<POS>(2));
            Assert.Equal("vendedor", f.CallerUser.NombreUsuario);
            Assert.Equal("Centro", f.Sucursal.Nombre);
            Assert.Equal(1, f.Empresa.IDEmpresa);
            Assert.Equal(2, f.Pos.CajaAcumula.IDCaja);
            // POS 2 accumulates into till 2, which has exactly one fixed fund of 500. Nothing has
            // opened that till yet.
            Assert.Equal(500, f.Pos.CajaAcumula.FondosFijos.Single().Monto);
            Assert.False(f.IsCajaDelPOSAbierta());
        }

        [Fact]
        public void GetSucursalAndPOSForLogin()
        {
            BranchFacade.GetSucursalAndPOSForLogin(out Sucursal s, out POS p, new EntityID<Sucursal>(2), new EntityID<POS>(3), Cnx);
            // On success, both entities come back through the out parameters.
            Assert.Equal(new object[] { 2L, "Punta Carretas", 3L, "Caja 1 Punta Carretas" }, new object[] { s.IDSucursal, s.Nombre, p.IDPOS, p.Descripcion });
            Assert.Equal(Messages.Facade_POSInvalido, Error(() => BranchFacade.GetSucursalAndPOSForLogin(out s, out p, new EntityID<Sucursal>(1), new EntityID<POS>(3), Cnx)));
            // Branch 9 with POS 1 reports an invalid branch, not an invalid POS, so the branch is
            // validated before the pairing.
            Assert.Equal(Messages.Facade_SucursalInvalida, Error(() => BranchFacade.GetSucursalAndPOSForLogin(out s, out p, new EntityID<Sucursal>(9), new EntityID<POS>(1), Cnx)));
        }

        [Fact]
        public void GetSucursalesForConfiguracion()
        {
            var sucursales = BranchFacade.GetSucursalesForConfiguracion(Cnx).OrderBy(x => x.IDSucursal).ToList();
            Assert.Equal(new[] { "Centro", "Punta Carretas", "Salto" }, sucursales.Select(x => x.Nombre));
            Assert.All(sucursales, x => Assert.Equal(1, x.Empresa.IDEmpresa));
            // A branch with no POS joins to an empty string, which is why the third entry is "".
            Assert.Equal(new[] { "1,2", "3", "" }, sucursales.Select(x => string.Join(",", x.POSs.Select(p => p.IDPOS).OrderBy(i => i))));
        }

        /// <summary>
        /// A null pos stores the value for the whole branch; a POS id limits it to that POS.
        /// </summary>
        private static void Propiedad(string codigo, string valor, long sucursal, long? pos)
        {
            Db().SavePropiedadSucursal(codigo, valor, sucursal, pos);
        }

        [Fact]
        public void CanStartUpApp()
        {
            // With no property saved, start-up is allowed.
            Assert.True(BranchFacade.CanStartUpApp(new EntityID<Sucursal>(1), new EntityID<POS>(1)));
            Propiedad("PROPIEDAD_SUCURSAL_APP_SALES_HABILITADA", "false", 1, null);
            Propiedad("PROPIEDAD_SUCURSAL_APP_SALES_HABILITADA", "true", 1, 2);
            // The branch-wide "false" blocks POS 1. POS 2 has its own "true", which overrides the
            // branch value. Branch 2 has no property of its own and stays allowed.
            Assert.False(BranchFacade.CanStartUpApp(new EntityID<Sucursal>(1), new EntityID<POS>(1)));
            Assert.True(BranchFacade.CanStartUpApp(new EntityID<Sucursal>(1), new EntityID<POS>(2)));
            Assert.True(BranchFacade.CanStartUpApp(new EntityID<Sucursal>(2), new EntityID<POS>(3)));
        }

        [Fact]
        public void CanDownloadUpdate()
        {
            Assert.True(BranchFacade.CanDownloadUpdate(Facade.Sucursal));
            Propiedad("PROPIEDAD_SUCURSAL_CAN_UPDATE_SALES", "false", 1, null);
            // Like start-up, updates are allowed until a branch-wide "false" is stored.
            Assert.False(BranchFacade.CanDownloadUpdate(Facade.Sucursal));
        }

        [Fact]
        public void SetVersionSistema()
        {
            Assert.Null(Facade.GetVersionSistema());
            Facade.SetVersionSistema("2.1.0");
            // The second call replaces the first, so a single PropiedadSucursal row remains.
            Facade.SetVersionSistema("2.1.1");
            Assert.Equal("2.1.1", Ingresar("cajero", 1, 1).GetVersionSistema());
            // The version is kept per POS: POS 2 on the same branch still reads null.
            Assert.Null(Ingresar("cajero", 1, 2).GetVersionSistema());
            Assert.Single(Db().CreateObjectSet<PropiedadSucursal>());
        }

        [Fact]
        public void GetDescuentoFacturaDefault()
        {
            Assert.Null(Facade.GetDescuentoFacturaDefault());
            Propiedad("PROPIEDAD_SUCURSAL_DESCUENTO_FACTURA_DEAFULT", "12.5", 1, null);
            // The stored text "12.5" comes back as the number 12.5.
            Assert.Equal(12.5, Facade.GetDescuentoFacturaDefault());
            Propiedad("PROPIEDAD_SUCURSAL_DESCUENTO_FACTURA_DEAFULT", "5", 1, 1);
            // The POS 1 value of 5 wins over the branch-wide 12.5.
            Assert.Equal(5, Facade.GetDescuentoFacturaDefault());
        }

        [Fact]
        public void SavePOS()
        {
            // The clone starts tracking before the edits so that SavePOS sees them as changes to
            // an existing row; the POS count stays at 3.
            var pos = Facade.Pos.Clone(true);
            pos.StartTracking();
            pos.Descripcion = "Caja principal";
            pos.CodigoValidacionTC = "POS09";
            Facade.SavePOS(pos);
            var leido = Ingresar("cajero", 1, 1).Pos;
            Assert.Equal(new[] { "Caja principal", "POS09" }, new[] { leido.Descripcion, leido.CodigoValidacionTC });
            Assert.Equal(3, Db().EmptyPOSSet.Count());
        }

        [Fact]
        public void IsDepositoVentasConfigurado()
        {
            Assert.True(Facade.IsDepositoVentasConfigurado());
            var ctx = Db();
            var sucursal = ctx.EmptySucursalSet.Single(x => x.IDSucursal == 1);
            sucursal.StartTracking();
            // Both the key and the navigation property are cleared, so the change applies to the
            // key.
            sucursal.IDDepositoVentas = null;
            sucursal.DepositoVentas = null;
            ctx.ApplyChanges(sucursal);
            ctx.SaveChanges();
            Assert.False(Facade.IsDepositoVentasConfigurado());
        }

        [Fact]
        public void GetAllCajasDeSucursal()
        {
            Assert.Equal(new long[] { 1, 2 }, Facade.GetAllCajasDeSucursal().Select(x => x.IDCaja).OrderBy(x => x));
            // cajero2 on branch 2 sees only till 3, so the tills listed depend on the facade's
            // branch.
            Assert.Equal(new long[] { 3 }, Ingresar("cajero2", 2, 3).GetAllCajasDeSucursal().Select(x => x.IDCaja));
        }
    }
}
