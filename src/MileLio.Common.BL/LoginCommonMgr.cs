/*
 * Checks a user's credentials and whether that user may sell in a branch; ValidateUser returns
 * null on failure, while CheckSalesLogin throws a controlled BusinessException.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class LoginCommonMgr
    {
        public Usuario ValidateUser(string usuario, string password, MileLioEntities ctx)
        {
            var user = ctx.UsuarioSet.FirstOrDefault(x => x.NombreUsuario == usuario);
            if (user == null || password == null)
                return null;
            // The stored Password is compared with the hex SHA-256 of the UTF-8 password;
            // ToHexString yields upper case, so the comparison ignores case.
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
            return string.Equals(user.Password, hash, StringComparison.OrdinalIgnoreCase) ? user : null;
        }

        public void CheckSalesLogin(Usuario usuario, Sucursal sucursal, MileLioEntities ctx)
        {
            if (!usuario.Habilitado)
                throw new BusinessException(string.Format(Messages.Login_UsuarioDeshabilitado, usuario.NombreUsuario), ExceptionType.CONTROLLED);
            var hoy = DateTime.Today;
            var empleado = usuario.Empleado;
            // A user without an employee record is refused; an employee of another branch passes
            // only if SucursalCommonMgr reports an exception for them within today.
            if (empleado == null || (empleado.IDSucursal != sucursal.IDSucursal
                && !new SucursalCommonMgr(ctx, usuario, sucursal.Empresa, sucursal).GetExcepcionesEmpleado(empleado.GetEntityID(), null, hoy, DateTimeUtil.GetDateCeiling(hoy)).Any()))
                throw new BusinessException(string.Format(Messages.Login_UsuarioNoVendeEnSucursal, usuario.NombreUsuario, sucursal.Nombre), ExceptionType.CONTROLLED);
        }
    }
}
