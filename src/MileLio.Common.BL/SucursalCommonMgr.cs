/*
 * Answers branch queries: whether a sucursal has a sales deposit set, and which employee
 * exceptions of the current Sucursal overlap a date range. SeguridadCommonMgr uses the second to
 * find today's sellers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class SucursalCommonMgr : BLManager
    {
        public SucursalCommonMgr(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
            : base(context, usuario, empresa, sucursal)
        {
        }

        public bool IsDepositoVentasConfigurado(EntityID<Sucursal> sucursal)
        {
            // Checks the sucursal passed in, not the manager's own. First throws
            // InvalidOperationException when no sucursal has that ID.
            return Context.EmptySucursalSet.Where(x => x.IDSucursal == sucursal.ID).Select(x => x.IDDepositoVentas).First().HasValue;
        }

        public List<SucursalEmpleadosVar> GetExcepcionesEmpleado(EntityID<Empleado> empleado, EntityID<TipoEmpleado> tipoEmpleado, DateTime? fechaDesde, DateTime? fechaHasta)
        {
            // Null filters are ignored. A record overlaps the range when it starts on or before
            // fechaHasta and ends on or after fechaDesde, and a null VigenciaHasta counts as
            // open-ended.
            return Context.EmptySucursalEmpleadosVarSet
                .Where(x => x.IDSucursal == Sucursal.IDSucursal
                            && (empleado == null || x.IDEmpleado == empleado.ID)
                            && (tipoEmpleado == null || x.IDTipoEmpleado == tipoEmpleado.ID)
                            && (!fechaHasta.HasValue || x.VigenciaDesde <= fechaHasta.Value)
                            && (!fechaDesde.HasValue || !x.VigenciaHasta.HasValue || x.VigenciaHasta.Value >= fechaDesde.Value))
                .OrderBy(x => x.VigenciaDesde).ToList();
        }
    }
}
