/*
 * Base for the facades the client calls: it holds the logged-in user, branch, company, commercial
 * group and POS. Most public methods open their own MileLioEntities stamped with that user, do
 * their work and dispose it, delegating rules to managers built on that context with the facade's
 * identity. GetContext and DisposeIfNeeded let a subclass share one context across calls through a
 * QueryHelper. PrintFactura instead works on a context the caller supplies, and saves it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Utils;
using MileLio.Entities;
using MileLio.Server.BL.Model.ReportsDTO;

namespace MileLio.Common.BL
{
    public abstract class CommonFacade
    {
        public abstract FacadeType FacadeType { get; }
        public Usuario CallerUser { get; protected set; }
        public Sucursal Sucursal { get; protected set; }
        public Empresa Empresa { get; protected set; }
        public GrupoComercial GrupoComercial { get; protected set; }
        public POS Pos { get; protected set; }
        /// <summary>
        /// Local wall-clock time, used here as the print date and by LogHelper as the login time.
        /// </summary>
        public static DateTime FechaActual()
        {
            return DateTime.Now;
        }
        /// <summary>
        /// Unlike CreateNewContext, the context returned here has no CallerUser set.
        /// </summary>
        protected static MileLioEntities CreateEmptyContext(string connectionString = null)
        {
            return connectionString == null ? new MileLioEntities() : new MileLioEntities(connectionString);
        }
        protected MileLioEntities CreateNewContext()
        {
            return new MileLioEntities { CallerUser = CallerUser };
        }
        /// <summary>
        /// Without a QueryHelper a fresh context is returned that the caller must release through
        /// DisposeIfNeeded; with one, the context is created once and cached on it, so later calls
        /// reuse it.
        /// </summary>
        protected MileLioEntities GetContext(QueryHelper qHelper)
        {
            if (qHelper == null)
                return CreateNewContext();
            if (qHelper.Context == null)
                qHelper.Context = CreateNewContext();
            return qHelper.Context;
        }
        /// <summary>
        /// Disposes only a context obtained for a null QueryHelper; a context cached on a helper
        /// stays open for its next use.
        /// </summary>
        protected void DisposeIfNeeded(QueryHelper qHelper, MileLioEntities ctx)
        {
            if (qHelper == null && ctx != null)
                ctx.Dispose();
        }
        /// <summary>
        /// AcceptChanges after the save marks the employee graph unchanged, so a later save does
        /// not send the same changes again.
        /// </summary>
        public virtual void SaveEmpleado(Empleado e)
        {
            using (var ctx = CreateNewContext())
            {
                ctx.ApplyChanges(e);
                ctx.SaveChanges();
                e.AcceptChanges();
            }
        }
        public void SaveUserGadget(GadgetUsuario gadget, GadgetType tipo)
        {
            using (var ctx = CreateNewContext())
            {
                // Owner and type are overwritten from the caller and the argument, whatever the
                // gadget carried.
                gadget.IDUsuario = CallerUser.IDUsuario;
                gadget.Tipo = tipo;
                ctx.ApplyChanges(gadget);
                ctx.SaveChanges();
                gadget.AcceptChanges();
            }
        }
        public List<GadgetUsuario> GetUserGadgets(GadgetType tipo, int pagina)
        {
            using (var ctx = CreateNewContext())
            {
                // ToList runs the query inside the using block, because the context is disposed on
                // return; results come ordered by id.
                return ctx.EmptyGadgetUsuarioSet.Where(x => x.IDUsuario == CallerUser.IDUsuario && x.Tipo == tipo && x.Pagina == pagina)
                    .OrderBy(x => x.IDGadgetUsuario).ToList();
            }
        }
        public MapeoImpresora GetMapeoImpresoraVouchersTC(long idPos)
        {
            using (var ctx = CreateNewContext())
            {
                return new ConfiguracionCommonMgr(ctx, CallerUser, Empresa, Sucursal).GetMapeoImpresoraVouchersTC(idPos);
            }
        }
        public List<MapeoImpresora> GetMapeoImpresoraLocal(EntityID<POS> pos)
        {
            using (var ctx = CreateNewContext())
            {
                return ctx.EmptyMapeoImpresoraSet.Where(x => x.IDPOS == pos.ID).ToList();
            }
        }
        public ParametroInst GetValorParametro(Sucursal sucursal, string codigo)
        {
            using (var ctx = CreateNewContext())
            {
                return new ConfiguracionCommonMgr(ctx, CallerUser, Empresa, Sucursal).GetValorParametroConfigurado(sucursal, codigo, true);
            }
        }
        public List<VariableNegocio> GetEffectiveVariablesNegocio(DateTime fecha)
        {
            using (var ctx = CreateNewContext())
            {
                // Variables in force on fecha: started on or before it and either open-ended or
                // ending on or after it.
                return ctx.EmptyVariableNegocioSet.Where(x => x.IDEmpresa == Empresa.IDEmpresa && x.VigenciaDesde <= fecha
                                                              && (!x.VigenciaHasta.HasValue || x.VigenciaHasta.Value >= fecha)).ToList();
            }
        }
        public void PrintFactura(MileLioEntities ctx, long idFactura, EntityID<POS> pos, bool esReimpresion)
        {
            // Any other pending changes on the caller's ctx are saved along with the print data at
            // the end.
            var factura = ctx.EmptyFacturaSet.Single(x => x.IDDocumento == idFactura);
            // With no numerator for this document type and POS, the invoice is stamped with a
            // print date but gets no form number.
            var numerador = ctx.EmptyFormularioNumeradorSet.FirstOrDefault(x => x.IDTipoDocumento == factura.IDTipoDocumento && x.IDPOS == pos.ID);
            factura.StartTracking();
            if (numerador != null)
            {
                numerador.StartTracking();
                // The numerator advances on every call, reprints included; e.g. UltimoNumero 41 in
                // series A becomes 42 and the invoice gets "A-42".
                numerador.UltimoNumero++;
                ctx.ApplyChanges(numerador);
                factura.Formularios.Add(new FormularioDocumento { Documento = factura, Serie = numerador.Serie, Numero = numerador.UltimoNumero });
                factura.SerieYNroPreimpreso = numerador.Serie + "-" + numerador.UltimoNumero;
            }
            // A reprint keeps its first print date; a first print, or a reprint of an invoice
            // never stamped, takes the current time.
            if (!esReimpresion || !factura.FechaImpresion.HasValue)
                factura.FechaImpresion = FechaActual();
            ctx.ApplyChanges(factura);
            ctx.SaveChanges();
        }
        public List<RptObjetivoSucursal> GetObjetivosActualesSucursal(EntityID<Sucursal> sucursal, bool includeObjetivoDiario)
        {
            using (var ctx = CreateNewContext())
            {
                var hoy = DateTime.Today;
                // Only objectives that cover today; daily ones are dropped unless
                // includeObjetivoDiario is true.
                var objetivos = ctx.EmptyObjetivoSucursalSet.Where(x => x.IDSucursal == sucursal.ID && x.FechaDesde <= hoy && x.FechaHasta >= hoy
                                                                       && (includeObjetivoDiario || !x.Diario)).OrderBy(x => x.FechaDesde).ToList();
                var productoMgr = new ProductoCommonMgr(ctx, CallerUser, Empresa, Sucursal);
                // For each objective, sums the branch's non-suspended invoices dated inside its
                // window: today only for a daily objective, otherwise from FechaDesde up to the
                // end of FechaHasta's day. Returns count negative, and each total is converted
                // into the company currency. The invoices are loaded with ToList before Sum
                // because ConvertPrecio is plain C# that the query provider cannot translate.
                return objetivos.Select(o => new RptObjetivoSucursal
                {
                    Descripcion = o.Descripcion,
                    FechaDesde = o.FechaDesde,
                    FechaHasta = o.FechaHasta,
                    MontoObjetivo = o.Monto,
                    MontoVendido = ctx.EmptyFacturaSet.Where(f => f.IDSucursal == sucursal.ID && !f.Suspendida && f.FechaDocumento >= (o.Diario ? hoy : o.FechaDesde)
                                                                 && f.FechaDocumento < (o.Diario ? hoy : o.FechaHasta.Date).AddDays(1)).ToList()
                        .Sum(f => (f.TipoDocumento.EsDevolucion ? -1 : 1) * productoMgr.ConvertPrecio(f.TotalFinalIVAIncl,
                                  new EntityID<Moneda>(f.IDMoneda.Value), Empresa.Moneda.GetEntityID(), false, sucursal))
                }).ToList();
            }
        }
    }
}
