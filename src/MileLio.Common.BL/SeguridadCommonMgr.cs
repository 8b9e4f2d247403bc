/*
 * Lists employee users for the current sucursal and records alternating entry and exit marks. All
 * of this goes through the shared Context and the Sucursal given to the constructor. An employee
 * based elsewhere is still listed when a branch exception from SucursalCommonMgr covers today, and
 * that exception's employee type replaces the employee's own. Each new mark takes the opposite
 * direction of the newest stored one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class SeguridadCommonMgr : BLManager
    {
        public SeguridadCommonMgr(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
            : base(context, usuario, empresa, sucursal)
        {
        }

        public List<VendedorSelectionData> GetVendedoresSucursalByFilter(string nombreUsuario, string nombre, string apellido, long? idTipoEmpleado, bool soloHabilitados)
        {
            var hoy = DateTime.Today;
            // Gets the exceptions that overlap today, from midnight to the last tick of the day.
            // They come ordered by VigenciaDesde, so FirstOrDefault below picks the one that
            // starts earliest.
            var excepciones = new SucursalCommonMgr(Context, CallerUser, Empresa, Sucursal).GetExcepcionesEmpleado(null, null, hoy, DateTimeUtil.GetDateCeiling(hoy));
            // ToList loads every user that has an Empleado into memory, so the later filters,
            // Coincide included, run in LINQ to Objects. An exception belongs to a user when its
            // IDEmpleado equals the employee's IDCliente.
            return Context.EmptyUsuarioSet.Where(x => x.Empleado != null).ToList()
                .Select(u => new { Usuario = u, Excepcion = excepciones.FirstOrDefault(e => e.IDEmpleado == u.Empleado.IDCliente) })
                .Where(x => x.Excepcion != null || x.Usuario.Empleado.IDSucursal == Sucursal.IDSucursal)
                .Select(x => new { x.Usuario, x.Usuario.Empleado, IDTipoEmpleado = x.Excepcion != null ? x.Excepcion.IDTipoEmpleado : x.Usuario.Empleado.IDTipoEmpleado })
                .Where(x => (!soloHabilitados || x.Usuario.Habilitado) && (!idTipoEmpleado.HasValue || x.IDTipoEmpleado == idTipoEmpleado.Value)
                            && Coincide(x.Usuario.NombreUsuario, nombreUsuario) && Coincide(x.Empleado.Nombre, nombre) && Coincide(x.Empleado.Apellido, apellido))
                .Select(x => new VendedorSelectionData
                {
                    IDUsuario = x.Usuario.IDUsuario,
                    NombreUsuario = x.Usuario.NombreUsuario,
                    Nombre = x.Empleado.Nombre,
                    Apellido = x.Empleado.Apellido,
                    IDTipoEmpleado = x.IDTipoEmpleado
                }).OrderBy(x => x.Apellido).ThenBy(x => x.Nombre).ToList();
        }

        /// <summary>
        /// A null or blank filter matches everything. Otherwise the check is a case-insensitive
        /// substring search for the trimmed filter, and a null value counts as empty. Example:
        /// valor "Perez" and filtro " per " search for "per", find it at index 0, and match.
        /// </summary>
        private static bool Coincide(string valor, string filtro)
        {
            return StringUtils.IsNullOrWhiteSpace(filtro) || (valor ?? "").IndexOf(filtro.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public EntradaSalida GetUltimoRegistroEntradaSalida(EntityID<Usuario> usuario)
        {
            return GetUltimosRegistrosEntradaSalida(usuario).FirstOrDefault();
        }

        public List<EntradaSalida> GetUltimosRegistrosEntradaSalida(EntityID<Usuario> usuario)
        {
            // Returns at most ten records with the newest FechaHora first, and ties go to the
            // higher IDEntradaSalida.
            return Context.EmptyEntradaSalidaSet.Where(x => x.IDUsuario == usuario.ID)
                .OrderByDescending(x => x.FechaHora).ThenByDescending(x => x.IDEntradaSalida).Take(10).ToList();
        }

        public void SaveEntradaSalida(EntityID<Usuario> usuario, DateTime hora)
        {
            var ultimo = GetUltimoRegistroEntradaSalida(usuario);
            // The first mark, or a mark after an exit, is an entry. A mark after an entry is an
            // exit.
            Context.ApplyChanges(new EntradaSalida
            {
                IDUsuario = usuario.ID,
                IDSucursal = Sucursal.IDSucursal,
                FechaHora = hora,
                Entrada = ultimo == null || !ultimo.Entrada
            });
        }
    }
}
