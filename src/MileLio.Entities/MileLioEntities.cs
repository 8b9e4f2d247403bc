/*
 * Object context for the application's entities. Each set property calls CreateObjectSet on every
 * access, and some entities are exposed under two names. ApplyChanges attaches a detached entity
 * by copying its scalar values onto the instance already held for the same key, or adds the entity
 * itself. LoadPropertiesIfNull follows dotted property paths and fills null entity references from
 * their foreign keys. The branch-property helpers read a value with a POS-then-branch fallback,
 * and write one through ApplyChanges and SaveChanges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Linq.Expressions;

namespace MileLio.Entities
{
    public class MileLioEntities : ObjectContext
    {
        public MileLioEntities()
            : this("name=MileLioEntities")
        {
        }
        public MileLioEntities(string connectionString)
            : base(connectionString)
        {
        }
        public Usuario CallerUser { get; set; }
        public IQueryable<ArqueoCaja> EmptyArqueoCajaSet => CreateObjectSet<ArqueoCaja>();
        public IQueryable<Banco> EmptyBancoSet => CreateObjectSet<Banco>();
        public IQueryable<Caja> EmptyCajaSet => CreateObjectSet<Caja>();
        public IQueryable<CategoriaClienteSucursal> EmptyCategoriaClienteSucursalSet => CreateObjectSet<CategoriaClienteSucursal>();
        public IQueryable<CategoriaProducto> EmptyCategoriaProductoSet => CreateObjectSet<CategoriaProducto>();
        public IQueryable<CodigoBarras> EmptyCodigoBarrasSet => CreateObjectSet<CodigoBarras>();
        public IQueryable<ConfiguracionMenuPOS> EmptyConfiguracionMenuPOSSet => CreateObjectSet<ConfiguracionMenuPOS>();
        public IQueryable<Documento> EmptyDocumentoSet => CreateObjectSet<Documento>();
        public IQueryable<EntradaSalida> EmptyEntradaSalidaSet => CreateObjectSet<EntradaSalida>();
        public IQueryable<Factura> EmptyFacturaSet => CreateObjectSet<Factura>();
        public IQueryable<FacturaMedioPago> EmptyFacturaMedioPagoSet => CreateObjectSet<FacturaMedioPago>();
        public IQueryable<FacturaMedioPagoCheque> EmptyFacturaMedioPagoChequeSet => CreateObjectSet<FacturaMedioPagoCheque>();
        public IQueryable<FacturaMedioPagoRetencion> EmptyFacturaMedioPagoRetencionSet => CreateObjectSet<FacturaMedioPagoRetencion>();
        public IQueryable<FidelizacionCliente> EmptyFidelizacionClienteSet => CreateObjectSet<FidelizacionCliente>();
        public IQueryable<FormularioNumerador> EmptyFormularioNumeradorSet => CreateObjectSet<FormularioNumerador>();
        public IQueryable<Gadget> EmptyGadgetSet => CreateObjectSet<Gadget>();
        public IQueryable<GadgetUsuario> EmptyGadgetUsuarioSet => CreateObjectSet<GadgetUsuario>();
        public IQueryable<IdentificacionTarjetaBanco> EmptyIdentificacionTarjetaBancoSet => CreateObjectSet<IdentificacionTarjetaBanco>();
        public IQueryable<Impuesto> EmptyImpuestoSet => CreateObjectSet<Impuesto>();
        public IQueryable<ListaPrecio> EmptyListaPrecioSet => CreateObjectSet<ListaPrecio>();
        public IQueryable<MapeoImpresora> EmptyMapeoImpresoraSet => CreateObjectSet<MapeoImpresora>();
        public IQueryable<Moneda> EmptyMonedaSet => CreateObjectSet<Moneda>();
        public IQueryable<MonedaCotizacion> EmptyMonedaCotizacionSet => CreateObjectSet<MonedaCotizacion>();
        public IQueryable<MovimientoCaja> EmptyMovimientoCajaSet => CreateObjectSet<MovimientoCaja>();
        public IQueryable<MovimientoStock> EmptyMovimientoStockSet => CreateObjectSet<MovimientoStock>();
        public IQueryable<ObjetivoSucursal> EmptyObjetivoSucursalSet => CreateObjectSet<ObjetivoSucursal>();
        public IQueryable<POS> EmptyPOSSet => CreateObjectSet<POS>();
        public IQueryable<Parametro> EmptyParametroSet => CreateObjectSet<Parametro>();
        public IQueryable<ParametroInst> EmptyParametroInstSet => CreateObjectSet<ParametroInst>();
        public IQueryable<PlanPagos> EmptyPlanPagosSet => CreateObjectSet<PlanPagos>();
        public IQueryable<PrecioSKU> EmptyPrecioSKUSet => CreateObjectSet<PrecioSKU>();
        public IQueryable<ProductoEmpresa> EmptyProductoEmpresaSet => CreateObjectSet<ProductoEmpresa>();
        public IQueryable<Remito> EmptyRemitoSet => CreateObjectSet<Remito>();
        public IQueryable<ReporteLayout> EmptyReporteLayoutSet => CreateObjectSet<ReporteLayout>();
        public IQueryable<SKUEmpresa> EmptySKUEmpresaSet => CreateObjectSet<SKUEmpresa>();
        public IQueryable<Sucursal> EmptySucursalSet => CreateObjectSet<Sucursal>();
        public IQueryable<SucursalEmpleadosVar> EmptySucursalEmpleadosVarSet => CreateObjectSet<SucursalEmpleadosVar>();
        public IQueryable<TerminoPago> EmptyTerminoPagoSet => CreateObjectSet<TerminoPago>();
        public IQueryable<TipoDocumento> EmptyTipoDocumentoSet => CreateObjectSet<TipoDocumento>();
        public IQueryable<TipoMedioPago> EmptyTipoMedioPagoSet => CreateObjectSet<TipoMedioPago>();
        public IQueryable<TipoMovimientoCaja> EmptyTipoMovimientoCajaSet => CreateObjectSet<TipoMovimientoCaja>();
        public IQueryable<Usuario> EmptyUsuarioSet => CreateObjectSet<Usuario>();
        public IQueryable<Vale> EmptyValeSet => CreateObjectSet<Vale>();
        public IQueryable<VariableNegocio> EmptyVariableNegocioSet => CreateObjectSet<VariableNegocio>();
        public IQueryable<Cliente> ClienteSet => CreateObjectSet<Cliente>();
        public IQueryable<Empresa> EmpresaSet => CreateObjectSet<Empresa>();
        public IQueryable<FidelizacionCliente> FidelizacionClienteSet => CreateObjectSet<FidelizacionCliente>();
        public IQueryable<POS> POSSet => CreateObjectSet<POS>();
        public IQueryable<Sucursal> SucursalSet => CreateObjectSet<Sucursal>();
        public IQueryable<SucursalEmpleadosVar> SucursalEmpleadosVarSet => CreateObjectSet<SucursalEmpleadosVar>();
        public IQueryable<Usuario> UsuarioSet => CreateObjectSet<Usuario>();
        public void ApplyChanges<T>(T entity)
            where T : EntityBase
        {
            // A Deleted state takes precedence over everything else: the entity is removed, and
            // nothing is copied or added.
            if (entity.ChangeTracker.State == EntityState.Deleted)
            {
                DeleteObject(entity);
                return;
            }
            // ID 0 marks a new entity, so no lookup is made; otherwise the instance already held
            // for that type and ID is taken, if there is one.
            var stored = entity.ID == 0 ? null : GetObjectByKey(entity.GetType(), entity.ID);
            if (stored != null && stored != entity)
            {
                // Only writable value-type and string properties are copied, so the stored
                // instance keeps its own navigation references, collections and change tracker.
                foreach (var p in entity.GetType().GetProperties().Where(p => p.CanWrite && (p.PropertyType.IsValueType || p.PropertyType == typeof(string))))
                    p.SetValue(stored, p.GetValue(entity));
            }
            // The set name is the name of the type that declares the key property plus "Set", so
            // an entity whose key is declared on a base class goes to the base class's set. The
            // stored instance is passed when one was found; otherwise the entity itself is passed.
            AddObject(EntityBase.KeyOf(entity.GetType()).DeclaringType.Name + "Set", stored ?? entity);
        }
        public void LoadPropertiesIfNull<T>(T entity, params Expression<Func<T, object>>[] paths)
            where T : class
        {
            // Each lambda body becomes a dotted path through QueryExtensions.PathOf and is split
            // on dots; a two-step path loads the first property, then the second on whatever the
            // first holds.
            foreach (var path in paths)
                Load(entity, QueryExtensions.PathOf(path.Body).Split('.'), 0);
        }
        public void LoadCollectionPropertiesIfNull<T>(IEnumerable<T> entities, params Expression<Func<T, object>>[] paths)
            where T : class
        {
            foreach (var entity in entities)
                LoadPropertiesIfNull(entity, paths);
        }
        private void Load(object e, string[] names, int i)
        {
            if (e == null || i == names.Length)
                return;
            // A collection does not use up a step of the path: each item is walked with the same
            // name index, so paths can pass through collection properties.
            if (e is IEnumerable items)
            {
                foreach (var item in items)
                    Load(item, names, i);
                return;
            }
            // Each name must be a public property of the object reached; a missing name leaves p
            // null.
            var p = e.GetType().GetProperty(names[i]);
            var value = p.GetValue(e);
            // Only a null reference to an EntityBase type is loaded. A reference that is already
            // set is kept and only walked, and a null collection stays null.
            if (value == null && typeof(EntityBase).IsAssignableFrom(p.PropertyType))
            {
                var fk = (long?)EntityBase.ForeignKeyOf(e.GetType(), p.Name)?.GetValue(e);
                // A missing foreign-key property, a null key or a 0 key loads nothing, and a key
                // with no matching object leaves the reference null.
                if (fk.GetValueOrDefault() != 0 && (value = GetObjectByKey(p.PropertyType, fk.Value)) != null)
                    p.SetValue(e, value);
            }
            // The walk continues from the loaded or existing value; null ends it.
            Load(value, names, i + 1);
        }
        public string GetPropiedadSucursal(string codigo, long idSucursal, long? idPos, bool usarValorSucursal)
        {
            // All rows for the code and branch are loaded first, so the POS match below runs in
            // memory, where a null idPos equals a null IDPOS.
            var propiedades = CreateObjectSet<PropiedadSucursal>().Where(x => x.Codigo == codigo && x.IDSucursal == idSucursal).ToList();
            // The exact POS row is tried first; a missing one falls back to the branch-wide row
            // only when usarValorSucursal is true. Example: POS 2 has no row and the branch row
            // holds "X", so true gives "X" and false gives null. With a null idPos, the first
            // lookup already finds the branch row.
            var propiedad = propiedades.FirstOrDefault(x => x.IDPOS == idPos)
                            ?? (usarValorSucursal ? propiedades.FirstOrDefault(x => x.IDPOS == null) : null);
            return propiedad?.Valor;
        }
        public void SavePropiedadSucursal(string codigo, string valor, long idSucursal, long? idPos)
        {
            // Reuses the row for exactly this POS or starts a new one with ID 0, which
            // ApplyChanges then adds. Unlike the read, this never falls back to the branch-wide
            // row.
            var propiedad = CreateObjectSet<PropiedadSucursal>().Where(x => x.Codigo == codigo && x.IDSucursal == idSucursal).ToList().FirstOrDefault(x => x.IDPOS == idPos)
                            ?? new PropiedadSucursal { Codigo = codigo, IDSucursal = idSucursal, IDPOS = idPos };
            propiedad.Valor = valor;
            ApplyChanges(propiedad);
            // Saves immediately, so each call commits its own value.
            SaveChanges();
        }
    }
}
