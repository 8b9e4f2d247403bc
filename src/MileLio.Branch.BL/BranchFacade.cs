/*
 * BranchFacade is the business-layer entry point for a branch point-of-sale client. A constructor
 * first loads the calling user, the branch (Sucursal), its company (Empresa), the commercial group
 * and the POS into inherited properties, and every instance method reads that state. Most methods
 * open an entity context, build a manager (FacturacionMgr, DocumentoMgr, a *CommonMgr and so on)
 * scoped to that state, delegate to it, call SaveChanges when something is written, and rethrow
 * whatever BLExceptionHandler.HandleException returns. Contexts come either from CreateNewContext
 * inside a using block, or from GetContext(qHelper) paired with DisposeIfNeeded in a finally
 * block, which lets a caller-supplied QueryHelper decide the context's lifetime. Multi-step writes
 * such as invoice creation, annulment, cash counts and billing a remito open the connection
 * themselves and run several saves inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Globalization;
using System.Linq;
using DevExpress.XtraReports;
using DevExpress.XtraReports.UI;
using MileLio.Commons.CreditValidations;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;
using MileLio.Common.BL;
using MileLio.Common.BL.ParamObjects;
using Microsoft.SqlServer.Replication;

namespace MileLio.Branch.BL
{
    /// <summary>
    /// Facade principal
    /// </summary>
    public class BranchFacade : CommonFacade
    {
        /// <summary>
        /// Reports this facade as BRANCH; the gadget methods below also pass GadgetType.BRANCH
        /// explicitly when they call the shared gadget code.
        /// </summary>
        public override FacadeType FacadeType
        {
            get { return FacadeType.BRANCH; }
        }

        #region Constructors

        /// <summary>
        /// Credential constructor: checks the user name and password, loads the branch, company and
        /// POS, confirms that the POS belongs to the branch, runs the sales-login check and
        /// optionally logs the login. Any missing piece stops construction with a controlled
        /// BusinessException, so an instance never exists with those properties unset.
        /// </summary>
        public BranchFacade(string usuario, string password, EntityID<Sucursal> sucursalID, EntityID<POS> posID, bool log = true)
        {
            try
            {
                // The context lives only for the constructor; the loaded entities are kept in
                // properties and outlive it, so the Include calls below decide which navigations
                // are populated afterwards.
                using (MileLioEntities ctx = CreateNewContext())
                {
                    var loginMgr = new LoginCommonMgr();
                    
                    // A null result from ValidateUser stands for rejected credentials and is
                    // turned into the controlled "invalid user" error.
                    CallerUser = loginMgr.ValidateUser(usuario, password, ctx);
                    
                    if (CallerUser == null)
                        throw new BusinessException(Messages.Facade_UsuarioInvalido, ExceptionType.CONTROLLED);

                    // Loads the branch together with its company and that company's currency, so
                    // Sucursal.Empresa.Moneda is already populated once the context is gone.
                    Sucursal = ctx.SucursalSet.Include(x=>x.Empresa.Moneda).Where(x => x.IDSucursal == sucursalID.ID).FirstOrDefault();

                    if (Sucursal == null)
                        throw new BusinessException(Messages.Facade_SucursalInvalida, ExceptionType.CONTROLLED);

                    // First() rather than FirstOrDefault: the branch was just found, so its
                    // company is expected to exist; if it does not, LINQ throws
                    // InvalidOperationException, which still goes through HandleException.
                    // GrupoComercial is then read from the company entity.
                    Empresa = ctx.EmpresaSet.Include(x=>x.Sucursales).Where(x=>x.IDEmpresa == Sucursal.Empresa.IDEmpresa).First();
                    GrupoComercial = Empresa.GrupoComercial;

                    // The POS must match both the requested POS id and the requested branch id. A
                    // POS id that belongs to another branch therefore yields null here and
                    // produces the "invalid POS" message. The background image and the
                    // accumulating cash box with its fixed funds are loaded as well.
                    Pos = ctx.POSSet.Include(x=>x.ImagenFondo).Include(x=>x.CajaAcumula.FondosFijos)
                            .Where(x => x.IDPOS == posID.ID && x.IDSucursal == sucursalID.ID).FirstOrDefault();

                    if (Pos == null)
                        throw new BusinessException(Messages.Facade_POSInvalido, ExceptionType.CONTROLLED);

                    // Compares the loaded POS's branch with the loaded branch; the message is
                    // formatted with the POS number and the branch name.
                    if (Pos.IDSucursal != Sucursal.IDSucursal)
                        throw new BusinessException(string.Format(Messages.Facade_POSFromAnotherSucursal, Pos.Numero, Sucursal.Nombre), ExceptionType.CONTROLLED);


                    // Runs only after the user and branch are both loaded, because the sales-login
                    // check takes both, together with the open context.
                    loginMgr.CheckSalesLogin(CallerUser, Sucursal, ctx);

                    ctx.CallerUser = CallerUser;

                    // log defaults to true; the id-based constructor below never writes a login
                    // record.
                    if (log)
                        LogHelper.LogLogin(CallerUser.IDUsuario, CallerUser.NombreUsuario);
                }
            }
            catch (Exception ex)
            {
                // Everything thrown in the constructor, including the controlled
                // BusinessExceptions above, is passed to HandleException, and whatever exception
                // it returns is what the caller sees.
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Id-based constructor: loads the same state straight from ids, without a password check,
        /// without CheckSalesLogin and without login logging. Each query uses First(), so an id
        /// that does not exist throws InvalidOperationException (routed through HandleException)
        /// instead of the controlled messages of the credential constructor.
        /// </summary>
        public BranchFacade(MileLio.Commons.Utils.EntityID<Usuario> usuario, MileLio.Commons.Utils.EntityID<Sucursal> sucursal, MileLio.Commons.Utils.EntityID<POS> pos)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    // Loads the user together with its employee and that employee's areas, which
                    // the credential path leaves to LoginCommonMgr.
                    CallerUser = ctx.UsuarioSet.Include(x => x.Empleado.Areas).Where(x => x.IDUsuario == usuario.ID).First();
                    Sucursal = ctx.SucursalSet.Include(x=>x.Empresa.Moneda).Where(x => x.IDSucursal == sucursal.ID).First();

                    
                    // Finds the company through the branch's IDEmpresa foreign key instead of the
                    // loaded Empresa navigation.
                    Empresa = ctx.EmpresaSet.Include(x => x.Sucursales).Where(x => x.IDEmpresa == Sucursal.IDEmpresa).First();
                    GrupoComercial = Empresa.GrupoComercial;

                    // Here the POS is found by its id alone; it is not filtered by branch.
                    Pos = ctx.POSSet.Include(x=>x.ImagenFondo).Include(x => x.CajaAcumula.FondosFijos)
                        .Where(x => x.IDPOS == pos.ID).First();

                    ctx.CallerUser = CallerUser;
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }
        #endregion Constructors

        /// <summary>
        /// Static login helper, usable before any instance exists. It tries one projection query
        /// for the POS and branch pair. On a hit it returns lightweight Sucursal and POS objects
        /// built only from name/description and id. On a miss both out values are null, and
        /// separate queries find out whether the branch or the POS is the part that failed, so the
        /// user gets a specific controlled message.
        /// </summary>
        public static void GetSucursalAndPOSForLogin(out Sucursal sucursalSoloCargadoNombre, out POS PosSoloCargadoDescripcion,
                                                    EntityID<Sucursal> idSucursal, EntityID<POS> idPOS, string connectionString)
        {
            try
            {
                using (MileLioEntities ctx = CreateEmptyContext(connectionString))
                {
                    // The anonymous projection reads only the branch name, branch id, POS
                    // description and POS id, not whole entities.
                    var nombrePos = ctx.EmptyPOSSet.Where(x => x.IDPOS == idPOS.ID && x.IDSucursal == idSucursal.ID).
                        Select(x => new {SucNombre = x.Sucursal.Nombre,IDSucursal = x.IDSucursal, posDesc = x.Descripcion, IDPOS = x.IDPOS}).FirstOrDefault();
                    if (nombrePos != null)
                    {
                        sucursalSoloCargadoNombre = new Sucursal(nombrePos.SucNombre, nombrePos.IDSucursal);
                        PosSoloCargadoDescripcion = new POS(nombrePos.posDesc, nombrePos.IDPOS);
                    }
                    else
                    {
                        // C# requires out parameters to be assigned before any normal return, so
                        // they are set to null before the diagnostic checks. If every check below
                        // passes, the method returns with both still null.
                        sucursalSoloCargadoNombre = null;
                        PosSoloCargadoDescripcion = null;

                        // SingleOrDefault throws if more than one branch row has this id, and
                        // returns null if none does, which becomes the "invalid branch" error.
                        Sucursal sucursal = ctx.EmptySucursalSet.SingleOrDefault(x => x.IDSucursal == idSucursal.ID);
                        if (sucursal == null)
                            throw new BusinessException(Messages.Facade_SucursalInvalida, ExceptionType.CONTROLLED);

                        // Uses the same POS-and-branch filter as the projection above, so a null
                        // here reports the POS as invalid.
                        POS pos = ctx.EmptyPOSSet.SingleOrDefault(x => x.IDPOS == idPOS.ID && x.IDSucursal == idSucursal.ID);
                        if (pos == null)
                            throw new BusinessException(Messages.Facade_POSInvalido, ExceptionType.CONTROLLED);

                        if (pos.IDSucursal != sucursal.IDSucursal)
                            throw new BusinessException(  String.Format(Messages.Facade_POSDeOtraSucursal, pos.Descripcion, sucursal.Nombre ),ExceptionType.CONTROLLED);
                    }
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Static and without try/catch, so exceptions reach the caller unwrapped. It uses the
        /// given connection string and returns every branch with its company and POS list loaded.
        /// </summary>
        public static List<Sucursal> GetSucursalesForConfiguracion(string connectionString)
        {
            using (MileLioEntities ctx = CreateEmptyContext(connectionString))
            {
                return ctx.EmptySucursalSet.Include(x => x.Empresa).Include(x => x.POSs).ToList();
            }
        }

        /// <summary>
        /// Reads the stored application version for the current branch and POS. It needs a
        /// constructed instance because it reads Sucursal.ID and Pos.ID.
        /// </summary>
        public string GetVersionSistema()
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    return ctx.GetPropiedadSucursal("PROPIEDAD_SUCURSAL_APP_VERSION", Sucursal.ID, Pos.ID, false);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Static startup gate. A missing or blank property means startup is allowed. Otherwise
        /// bool.Parse decides: "True" or "false" in any letter case works, while "1" or "yes" throw
        /// FormatException, which HandleException then processes.
        /// </summary>
        public static bool CanStartUpApp(EntityID<Sucursal> sucursal, EntityID<POS> pos)
        {
            try
            {
                // Only the branch argument is checked here; pos.ID is read further down.
                if (sucursal == null)
                    throw new ArgumentNullException("sucursal");

                using (MileLioEntities ctx = CreateEmptyContext())
                {
                    string val = ctx.GetPropiedadSucursal("PROPIEDAD_SUCURSAL_APP_SALES_HABILITADA", sucursal.ID, pos.ID, true);

                    if (StringUtils.IsNullOrWhiteSpace(val))
                        return true;

                    return bool.Parse(val);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Same rule as CanStartUpApp, but the property is read at branch level: null is passed
        /// where a POS id would go. Blank gives true, and any other value goes through bool.Parse.
        /// </summary>
        public static bool CanDownloadUpdate(Sucursal sucursal)
        {
            try
            {
                if (sucursal == null)
                    throw new ArgumentNullException("sucursal");

                using (MileLioEntities ctx = CreateEmptyContext())
                {
                    string val = ctx.GetPropiedadSucursal("PROPIEDAD_SUCURSAL_CAN_UPDATE_SALES", sucursal.ID, null, true);

                    if (StringUtils.IsNullOrWhiteSpace(val))
                        return true;

                    return bool.Parse(val);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Writes the version property at the same branch and POS level that GetVersionSistema
        /// reads.
        /// </summary>
        public void SetVersionSistema(string version)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    ctx.SavePropiedadSucursal("PROPIEDAD_SUCURSAL_APP_VERSION", version, Sucursal.ID, Pos.ID);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Returns null when the default invoice discount property is missing or blank, so callers
        /// can tell "not configured" apart from 0.
        /// </summary>
        public double? GetDescuentoFacturaDefault()
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    string v = ctx.GetPropiedadSucursal("PROPIEDAD_SUCURSAL_DESCUENTO_FACTURA_DEAFULT", Sucursal.ID, Pos.ID, true);

                    if (StringUtils.IsNullOrWhiteSpace(v))
                        return null;

                    // Parses with a fixed en-US culture so the result does not depend on the
                    // machine's regional settings. "12.5" gives 12.5. Because the default number
                    // style allows thousands separators, "12,5" gives 125 instead of failing.
                    return  Double.Parse(v, new CultureInfo("en-US", false) );
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The gadget manager gets user, company and branch, and the POS is passed on the call, so
        /// gadget lookup is scoped to this terminal.
        /// </summary>
        public MileLio.Commons.Interfaces.IGadget GetGadget(long implGadget)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    GadgetCommonMgr gadgetMgr = new GadgetCommonMgr(ctx, CallerUser, Empresa, Sucursal);
                    return gadgetMgr.GetGadget(GadgetType.BRANCH, implGadget, Pos);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Same scoping as GetGadget, but returns the whole list of BRANCH gadgets available for
        /// this POS.
        /// </summary>
        public List<MileLio.Commons.Interfaces.IGadget> GetAllAvailableGadgets()
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    GadgetCommonMgr gadgetMgr = new GadgetCommonMgr(ctx, CallerUser, Empresa, Sucursal);
                    return gadgetMgr.GetAllAvailableGadgets(GadgetType.BRANCH, Pos);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }
        /// <summary>
        /// Forwards to the inherited overload with the BRANCH gadget type; errors are passed
        /// through HandleException here as well.
        /// </summary>
        public void SaveUserGadget(GadgetUsuario gadget)
        {
            try
            {
                SaveUserGadget(gadget, GadgetType.BRANCH);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// pagina is passed through unchanged to the inherited overload, together with the BRANCH
        /// type.
        /// </summary>
        public List<GadgetUsuario> GetUserGadgets(int pagina)
        {
            try
            {
                return GetUserGadgets(GadgetType.BRANCH, pagina);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// ProductoMgr is scoped to user, branch and POS, so the lookup by code runs in the context
        /// of this terminal.
        /// </summary>
        public ProductoEmpresa GetProductoByCode(string code)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    ProductoMgr pMgr = new ProductoMgr(ctx, this.CallerUser, this.Sucursal, this.Pos);

                    return pMgr.GetProductoByCode(code);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The first of the QueryHelper methods: GetContext(qHelper) supplies the context, and
        /// DisposeIfNeeded runs in finally on every path, including after an exception, so the
        /// helper governs whether the context survives the call.
        /// </summary>
        public List<ConfiguracionMenuPOS> GetConfiguracionMenu(TipoDoc tipoDoc, bool includeTipoDocumentoImage, bool? onlyTiposDocManual, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                DocumentoMgr docMgr = new DocumentoMgr(ctx, this.CallerUser, this.Sucursal, this.Pos);

                return docMgr.GetConfiguracionMenu(tipoDoc, includeTipoDocumentoImage, onlyTiposDocManual);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Asks DocumentoMgr for the document type to offer by default when invoicing starts on
        /// this POS.
        /// </summary>
        public ConfiguracionMenuPOS GetTipoDocumentoDefaultForFacturacion()
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    return new DocumentoMgr(ctx, this.CallerUser, this.Sucursal, this.Pos).
                            GetTipoDocumentoDefaultForFacturacion();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Uses the company-level DocumentoCommonMgr but passes this POS's id, so the next
        /// pre-printed number is looked up for this terminal.
        /// </summary>
        public SerieNumero GetSiguienteNumeroPreimpreso(EntityID<TipoDocumento> idTipoDocumento)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    return new DocumentoCommonMgr(ctx, this.CallerUser, this.Empresa, this.Sucursal).
                        GetSiguienteNumeroPreimpreso(idTipoDocumento, this.Pos.GetEntityID());
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Delegates to FacturacionMgr for the document type to use against the given one; context
        /// lifetime follows qHelper.
        /// </summary>
        public TipoDocumento GetTipoDocumentoContraDocumento(EntityID<TipoDocumento> tipoDoc, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                return new FacturacionMgr(ctx, this.CallerUser, this.Sucursal, this.Pos).
                        GetTipoDocumentoContraDocumento(tipoDoc);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }
      
        /// <summary>
        /// Creates a manual cash movement. The manager builds it with the final flag set to true,
        /// SaveChanges persists it, and AcceptChanges clears its tracked changes so the returned
        /// object is not seen as modified. On failure the handler also receives the name
        /// "MovimientoCaja".
        /// </summary>
        public MovimientoCaja CreateMovimientoCajaManual(EntityID<TipoMovimientoCaja> tipoMovCajaID, EntityID<TipoMedioPago> tipoMedioPagoID, 
                                                                     EntityID<Moneda> monedaID, EntityID<PlanPagos> planPagos, decimal montoEnMonedaOrigen, 
                                                                     string descripcion, string nroComprobante)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturacionMgr facmgr = new FacturacionMgr(ctx, this.CallerUser, this.Sucursal, this.Pos);
                    
                    MovimientoCaja mov = facmgr.CreateMovimientoCaja(tipoMovCajaID, tipoMedioPagoID, monedaID, planPagos,
                                                                                     montoEnMonedaOrigen, descripcion, nroComprobante, true);
                    
                    ctx.SaveChanges();
                    mov.AcceptChanges();
                    return mov;
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex, typeof(MovimientoCaja).Name);
            }
        }

        /// <summary>
        /// The manager records the reversal against the given movement; nothing is stored until
        /// SaveChanges, in the same context.
        /// </summary>
        public void ExtornarMovimientoCaja(EntityID<MovimientoCaja> idMovimientoCaja)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturacionMgr facmgr = new FacturacionMgr(ctx, this.CallerUser, this.Sucursal, this.Pos);

                    facmgr.ExtornarMovimientoCaja(idMovimientoCaja);
                    
                    ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }



        /// <summary>
        /// Currency compensation can produce several movements. They are all saved in one
        /// SaveChanges, then each has AcceptChanges called, and the list is returned.
        /// </summary>
        public List<MovimientoCaja> CompensarMoneda(EntityID<TipoMedioPago> tipoMedioPago, EntityID<Moneda> monedaOrigen,
                                                EntityID<Moneda> monedaDestino, EntityID<PlanPagos> planPagos, decimal montoMonedaOrigen,
                                                string descripcion, string nroComprobante)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturacionMgr facMgr = new FacturacionMgr(ctx, this.CallerUser, this.Sucursal, this.Pos);
                    var movs = facMgr.CompensarMoneda(tipoMedioPago, monedaOrigen, monedaDestino, planPagos, montoMonedaOrigen, descripcion, nroComprobante);

                    ctx.SaveChanges();

                    movs.ForEach(x => x.AcceptChanges());

                    return movs;
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// arqueo is optional and is passed as null when omitted, so the manager gets either a
        /// specific cash count or none.
        /// </summary>
        public List<ArqueoValorCajaDTO> GetValoresParaRemesa(ArqueoCajaDTO arqueo = null)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturacionMgr facMgr = new FacturacionMgr(ctx, this.CallerUser, this.Sucursal, this.Pos);

                    return facMgr.GetValoresParaRemesa(arqueo);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Hands the selected values and comments to the manager, then saves everything it added in
        /// one SaveChanges.
        /// </summary>
        public void CreateMovimientosCajaRemesa(List<ArqueoValorCajaDTO> valores, string comentarios)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturacionMgr facMgr = new FacturacionMgr(ctx, this.CallerUser, this.Sucursal, this.Pos);

                    facMgr.CreateMovimientosCajaRemesa(valores, comentarios);

                    ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Delegates to DocumentoMgr, which picks from the given list of document types; context
        /// lifetime follows qHelper.
        /// </summary>
        public TipoDocumento GetLastTipoDocumentoImpreso(List<TipoDocumento> tiposDoc, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                DocumentoMgr mgr = new DocumentoMgr(ctx, CallerUser, Sucursal, Pos);

                return mgr.GetLastTipoDocumentoImpreso(tiposDoc);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }


        /// <summary>
        /// Uses the security manager; the filters and the soloHabilitados flag are passed through
        /// unchanged.
        /// </summary>
        public List<MileLio.Entities.VendedorSelectionData> GetVendedoresSucursalByFilter(string nombreUsuario, string nombre, string apellido,
                                                                                                    long? idTipoEmpleado, bool soloHabilitados)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    SeguridadCommonMgr mgr = new SeguridadCommonMgr(ctx, CallerUser, Empresa, Sucursal);

                    return mgr.GetVendedoresSucursalByFilter(nombreUsuario, nombre, apellido, idTipoEmpleado, soloHabilitados);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Always checks the current branch, taken from Sucursal.GetEntityID(), not a caller-chosen
        /// one.
        /// </summary>
        public bool IsDepositoVentasConfigurado(QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                 SucursalCommonMgr mgr = new SucursalCommonMgr(ctx, CallerUser, Empresa, Sucursal);

                 return mgr.IsDepositoVentasConfigurado(Sucursal.GetEntityID());
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }


        /// <summary>
        /// ApplyChanges brings the POS object's tracked changes into a new context, SaveChanges
        /// writes them, and AcceptChanges marks them as applied on the caller's object. On failure
        /// the handler receives this.Pos, not the argument.
        /// </summary>
        public void SavePOS(MileLio.Entities.POS pos)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    ctx.ApplyChanges(pos);
                    ctx.SaveChanges();
                    pos.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex, this.Pos);
            }
        }

        /// <summary>
        /// Asks for the automatically generated voucher document type that goes with the given
        /// document type.
        /// </summary>
        public TipoDocumento  GetTipoDocumentoVale(TipoDocumento tipoDoc, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.GetTipoDocumentoValeAutoGenerado(tipoDoc);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }


        /// <summary>
        /// Creates a retail invoice in one database transaction covering three SaveChanges calls:
        /// the invoice, the link to a manual voucher, and the pending authorizations. It returns
        /// the manager's result together with the saved invoice object.
        /// </summary>
        public Tuple<ReturnFacturacion, Factura> CreateFacturaRetail(Factura factura, FidelizacionCliente tarjetaFidelizacion, decimal vueltoMonedaLocal, decimal vueltoMonedaUSD)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    // The connection is opened explicitly and a transaction is started on it, so
                    // the separate SaveChanges calls below commit or fail as a unit. If an
                    // exception leaves the using block before Commit, disposing the transaction
                    // rolls back every write made so far.
                    if (ctx.Connection.State != System.Data.ConnectionState.Open)
                        ctx.Connection.Open();

                    using (var transaction = ctx.Connection.BeginTransaction())
                    {
                        // All further work, including the saves, is done on tempfactura, the
                        // result of Clone(false). That object is what gets returned; the factura
                        // argument is used again only for error reporting.
                        Factura tempfactura = factura.Clone(false);
                        FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                        // The manager receives the clone, null for the second argument, the
                        // loyalty card's id, the change due in local currency and in USD, the
                        // document type's Manual flag, and false.
                        ReturnFacturacion retFact = facMgr.CreateFacturaRetail(tempfactura, null,tarjetaFidelizacion.GetEntityID(), vueltoMonedaLocal, vueltoMonedaUSD, tempfactura.TipoDocumento.Manual, false);
                        
                        // This first save gives tempfactura its stored ID. The authorization loops
                        // below copy that ID into records that do not yet point anywhere.
                        ctx.SaveChanges();

                        tempfactura.AcceptChanges();

                        // Looks for a voucher payment that was used but never linked to a payment;
                        // see GetMedioPagoValeManual.
                        FacturaMedioPago mp = GetMedioPagoValeManual(tempfactura);

                        if (mp != null)
                        {
                            //Se le asocia la factura al medio de pago del vale ya generado de tipo Vale.
                            mp.Vale.FacturaMedioPagoUso = mp;
                            // Sets the voucher's usage link to this payment, then applies and
                            // saves it inside the same transaction.
                            ctx.ApplyChanges(mp);
                            ctx.SaveChanges();
                            mp.AcceptChanges();
                        }


                        // Invoice-level authorizations with IDEntidad of 0 or less get the new
                        // invoice ID; ones that already have a positive id keep it. For example,
                        // IDEntidad 0 on an invoice saved as 1234 becomes 1234.
                        foreach (Autorizacion auto in tempfactura.AutorizacionesPendientes)
                        {
                            if (auto.IDEntidad <= 0)
                                auto.IDEntidad = tempfactura.ID;

                            ctx.ApplyChanges(auto);
                        }

                        // Line-level authorizations follow the same rule, but take the ID of their
                        // own line instead of the invoice's.
                        foreach (var linea in tempfactura.Lineas)
                            foreach (var auto in linea.AutorizacionesPendientes)
                            {
                                if (auto.IDEntidad <= 0)
                                    auto.IDEntidad = linea.ID;

                                ctx.ApplyChanges(auto);
                            }

                        // Saves the authorizations, then commits; only after Commit are all three
                        // saves permanent.
                        ctx.SaveChanges();

                        transaction.Commit();

                        return new Tuple<ReturnFacturacion, Factura>(retFact, tempfactura);
                    }
                }
            }
            catch (Exception ex)
            {
                // The handler receives the caller's original invoice, not the clone.
                throw BLExceptionHandler.HandleException(ex, factura);
            }
        }

        /// <summary>
        /// Wholesale version of invoice creation: same transaction pattern and clone, without
        /// change amounts or voucher handling. It also links the remitos listed in Dato5 to the new
        /// invoice. Null entries in the authorization lists are skipped.
        /// </summary>
        public Factura CreateFacturaMayorista(Factura factura, FidelizacionCliente tarjetaFidelizacion)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    if (ctx.Connection.State != System.Data.ConnectionState.Open)
                        ctx.Connection.Open();

                    using (var transaction = ctx.Connection.BeginTransaction())
                    {
                        Factura tempfactura = factura.Clone(false);
                        FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                        facMgr.CreateFacturaMayorista(tempfactura, tarjetaFidelizacion.GetEntityID());

                        ctx.SaveChanges();

                        tempfactura.AcceptChanges();

                        // Dato5 carries remito ids joined with ';', as filled by ReanudarFactura.
                        // For example, "15;27" links remitos 15 and 27. A piece that is not a
                        // number makes long.Parse throw, and since Commit is never reached the
                        // whole invoice is rolled back.
                        string remitos = tempfactura.Dato5;

                        if (!StringUtils.IsNullOrWhiteSpace(remitos))
                        {
                            string[] rtos = remitos.Split(';');

                            foreach (string id in rtos)
                            {
                                var refID = long.Parse(id);

                                // A listed id with no matching remito is skipped silently.
                                Remito rto = ctx.EmptyRemitoSet.FirstOrDefault(x => x.IDDocumento == refID);

                                if (rto != null)
                                {
                                    // StartTracking must come before the change so that the new
                                    // IDFactura is recorded and ApplyChanges picks it up.
                                    rto.StartTracking();
                                    rto.IDFactura = tempfactura.ID;
                                    ctx.ApplyChanges(rto);
                                }
                            }

                            // Remito links are saved only when Dato5 had content; the
                            // authorizations get their own save below.
                            ctx.SaveChanges();
                        }

                        // Same rule as in the retail method: authorizations with IDEntidad of 0 or
                        // less point at the new invoice, those with a positive id are left as they
                        // are.
                        foreach (Autorizacion auto in tempfactura.AutorizacionesPendientes)
                        {
                            if (auto != null)
                            {
                                if (auto.IDEntidad <= 0)
                                    auto.IDEntidad = tempfactura.ID;

                                ctx.ApplyChanges(auto);
                            }
                        }

                        // Line-level authorizations take their own line's ID when IDEntidad is 0
                        // or less.
                        foreach (var linea in tempfactura.Lineas)
                            foreach (var auto in linea.AutorizacionesPendientes)
                            {
                                if (auto != null)
                                {
                                    if (auto.IDEntidad <= 0)
                                        auto.IDEntidad = linea.ID;

                                    ctx.ApplyChanges(auto);
                                }
                            }

                        ctx.SaveChanges();

                        transaction.Commit();

                        return tempfactura;
                    }
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex, factura);
            }
        }


        /// <summary>
        /// Returns the first payment of the invoice, in MediosPago order, that matches the rule in
        /// the inline comment below, or null if none does. Only Vale payments have their Vale read.
        /// </summary>
        private FacturaMedioPago GetMedioPagoValeManual(Factura factura)
        {
            foreach (FacturaMedioPago mp in factura.MediosPago)
            {
                if (mp.TipoMPago == TipoMPago.Vale)
                    if (mp.Vale.Utilizado && mp.Vale.FacturaMedioPagoUso == null)//Si es vale, está utilizado y no tiene FacturaMedioPagoUso asociado, es un vale manual.
                        return mp;
            }
            return null;
        }

        /// <summary>
        /// Computes the invoice result without saving anything. The return flag comes from the
        /// invoice's own document type, and the last argument is fixed to false.
        /// </summary>
        public ReturnFacturacion GetReturnFactura(Factura factura, TarjetaFidelizacion tarjetaFidelizacion, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.GetReturnFactura(factura, tarjetaFidelizacion, factura.TipoDocumento.EsDevolucion, false);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Asks the manager whether payment methods are ready for invoicing on this branch and POS.
        /// </summary>
        public bool CheckMediosPagoHabilitadosForFacturacion(QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.CheckMediosPagoHabilitadosForFacturacion();
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }


        /// <summary>
        /// Returns the payment plans available to the current branch; context lifetime follows
        /// qHelper.
        /// </summary>
        public List<PlanPagos> GetPlanesPagoSucursal(QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.GetPlanesPagoSucursal();
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Each tuple pairs a credit card and a bank with a list of untyped objects, built by the
        /// manager from the plans and promotions enabled for the branch.
        /// </summary>
        public List<Tuple<TarjetaCredito, Banco, List<object>>> GetPlanesYPromosHabilitadasSucursal(QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.GetPlanesYPromosHabilitadasSucursal();
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }


        /// <summary>
        /// Looks up a voucher by id and returns the manager's SearchValeParam result.
        /// </summary>
        public SearchValeParam SearchVale(EntityID<Vale> id, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.SearchVale(id);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Lists the branches the manager reports as allowed to receive vouchers.
        /// </summary>
        public List<Sucursal> SucursalesAutorizadasRecepcionVale(QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.SucursalesAutorizadasRecepcionVale();
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Checks one branch id against the same voucher-reception rule as the list above.
        /// </summary>
        public bool SucursalAutorizadaRecepcionVale(EntityID<Sucursal> idSucursal, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.SucursalAutorizadaRecepcionVale(idSucursal);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }


        /// <summary>
        /// Looks up a loyalty card by its number.
        /// </summary>
        public FidelizacionCliente SearchTarjetaFidelizacion(long numero, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.SearchTarjetaFidelizacion(numero);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Gets the loyalty record linked to a retail customer; context lifetime follows qHelper.
        /// </summary>
        public FidelizacionCliente GetTarjetaFidelizacion(ClienteRetail cliente, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);
            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);
                return facMgr.GetTarjetaFidelizacion(cliente);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Converts an amount in the given currency to points for the card. The inversion flag
        /// defaults to false and is passed through unchanged.
        /// </summary>
        public decimal ConvertMonedaToPuntos(decimal precio, EntityID<Moneda> moneda, TarjetaFidelizacion tarjeta, bool invertirValoresCompraVentaAUtilizar = false)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                    return facMgr.ConvertMonedaToPuntos(precio, moneda, tarjeta, invertirValoresCompraVentaAUtilizar);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Reverse of ConvertMonedaToPuntos, taking the same currency, card and inversion flag.
        /// </summary>
        public decimal ConvertPuntosToMoneda(decimal puntos, EntityID<Moneda> moneda, TarjetaFidelizacion tarjeta, bool invertirValoresCompraVentaAUtilizar = false)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                    return facMgr.ConvertPuntosToMoneda(puntos, moneda, tarjeta, invertirValoresCompraVentaAUtilizar);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Suspends a clone of the invoice, passing the original's document type, and saves in one
        /// SaveChanges with no explicit transaction; the clone is not returned.
        /// </summary>
        public void SuspenderFactura(Factura factura)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    Factura tempfactura = factura.Clone(false);
                    FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                    facMgr.SuspenderFactura(tempfactura, factura.TipoDocumento);

                    ctx.SaveChanges();

                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Uses the company-level invoicing manager but adds this POS, so only suspended invoices
        /// that can be resumed here for the given document type and currency are listed.
        /// </summary>
        public List<FacturaSelectionData> GetFacturasForReaundacion(TipoDocumento tipoDocumento, Moneda moneda)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturacionCommonMgr mgr = new FacturacionCommonMgr(ctx, CallerUser, Empresa, Sucursal);

                    return mgr.GetFacturasForReaundacion(tipoDocumento, moneda, this.Pos);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Resumes a suspended invoice. It loads the invoice, builds a copy ready for invoicing
        /// again, and deletes the stored suspended invoice (with its sold voucher) in a separate
        /// context before returning the copy. The stored record is gone once this returns, whether
        /// or not the caller later saves the copy.
        /// </summary>
        public Factura ReanudarFactura(EntityID<Factura> idFactura, List<CategoriaProducto> allCategorias, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                // The null check runs before any query, and the resulting ArgumentNullException is
                // routed through HandleException like the other errors.
                if (idFactura == null)
                    throw new ArgumentNullException("idFactura");

                Factura factura = GetFacturaForFacturacion(idFactura , qHelper);

                // A missing invoice raises EntityNotFoundException with the type and the requested
                // id.
                if (factura == null)
                    throw new EntityNotFoundException(typeof(Factura), idFactura.ID);

                // The copy, not the loaded invoice, is returned. For each line, every category's
                // rule values are set first and the product property values are added after that,
                // before the rules evaluate the line.
                Factura newFactura = factura.Clone(true);

                foreach (FacturaLinea linea in newFactura.Lineas)
                {
                    allCategorias.ForEach(x => linea.SetValorCategoriaPropertiesForRules(x));

                    linea.AddPropiedadesProductoPropertiesForRules();
                }

                // Resets the copy to an unsaved draft: not suspended, internal series "TEMP", and
                // no document id taken from the stored invoice.
                newFactura.Suspendida = false;
                newFactura.SerieInterna = "TEMP";
                newFactura.IDDocumento = 0;

                //Los Vales se borrarán en GrabarFacturaRetail. Pero se actualiza la serie y el nro x las dudas
                if (newFactura.ValeVendido != null)
                {
                    newFactura.ValeVendido.IDDocumento = 0;
                    newFactura.ValeVendido.SerieInterna = "TEMP";
                }

                // ctxDelete is separate from any qHelper context and is disposed in its own
                // finally block, so the delete commits on its own SaveChanges whatever the caller
                // does with the shared context.
                MileLioEntities ctxDelete = CreateNewContext();

                try
                {
                    // Single() throws if the id matches no row or more than one row.
                    Factura factura2 = ctxDelete.EmptyFacturaSet.Include(x => x.ValeVendido).Where(x => x.IDDocumento == idFactura.ID).Single();
                    // Loads the lines with their applied promotions and the linked remitos into
                    // ctxDelete before the delete.
                    ctxDelete.LoadPropertiesIfNull(factura2, x => x.Lineas[0].PromocionesAplicadas);
                    ctxDelete.LoadPropertiesIfNull(factura2, x => x.Remitos);

                    if (factura2.ValeVendido != null)
                        ctxDelete.DeleteObject(factura2.ValeVendido);

                    // The ids of the remitos linked to the suspended invoice are kept in the
                    // copy's Dato5, joined with ';', which CreateFacturaMayorista later splits to
                    // link them to the new invoice.
                    if (factura2.Remitos.Any())
                    {
                        string remitos = StringUtils.Flatten(factura2.Remitos.Select(x => x.ID), ";");
                        newFactura.Dato5 = remitos;
                    }

                    // Clearing the collection removes only the invoice-remito links, so the
                    // remitos themselves stay and can be linked again.
                    factura2.Remitos.Clear();
                    ctxDelete.DeleteObject(factura2);
                    ctxDelete.SaveChanges();
                }
                finally
                {
                    ctxDelete.Dispose();
                }

                return newFactura;
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }


        /// <summary>
        /// The flag tells the manager whether to search only in the current branch.
        /// </summary>
        public Factura SearchFactura(EntityID<Factura> idFactura, bool buscarSoloEnEstaSucursal, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.SearchFactura(idFactura, buscarSoloEnEstaSucursal);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);

            }
        }


        /// <summary>
        /// Asks the manager for the collection date of a card payment.
        /// </summary>
        public DateTime GetFechaCobroMedioPagoTarjeta(FacturaMedioPago mpt, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.GetFechaCobroMedioPagoTarjeta(mpt);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Lists the document types that can be used to sell a voucher.
        /// </summary>
        public List<TipoDocumento> GetTiposDocumentosForVentaVale(QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.GetTiposDocumentosForVentaVale();
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Public entry point: it obtains the context from qHelper, handles exceptions and
        /// disposes. The private overload below does the lookup on whichever context it is given.
        /// </summary>
        public Factura GetFacturaForFacturacion(EntityID<Factura> idFactura, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);
            
            try
            {
                return GetFacturaForFacturacion(idFactura, ctx);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);   
            }
        }

        /// <summary>
        /// Has no exception handling of its own, so callers must wrap it.
        /// </summary>
        private Factura GetFacturaForFacturacion(EntityID<Factura> idFactura, MileLioEntities ctx)
        {
             FacturacionMgr facMgr = new FacturacionMgr(ctx, this.CallerUser, this.Sucursal, this.Pos);
            return facMgr.GetFacturaForFacturacion(idFactura);
        }

        /// <summary>
        /// No try/catch here, so failures reach the caller unwrapped.
        /// </summary>
        public bool AreFacturasSuspendidas()
        {
            using (MileLioEntities ctx = CreateNewContext())
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.AreFacturasSuspendidas();
            }
        }

        /// <summary>
        /// The manager records the rollback of the given invoice, and the result is stored with one
        /// SaveChanges.
        /// </summary>
        public void RollBackFactura(EntityID<Factura> factura)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                    facMgr.RollBackFactura(factura);
                    
                    ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Annuls an invoice inside a transaction and returns the document the manager creates for
        /// it. The series and number passed in identify the reversal document, and it becomes
        /// permanent only after Commit.
        /// </summary>
        public Factura AnularFactura(EntityID<Factura> facturaID, string obs, string serieDocumentoExtorno, long numeroDocumentomExtorno)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    if (ctx.Connection.State != System.Data.ConnectionState.Open)
                        ctx.Connection.Open();

                    using (var transaction = ctx.Connection.BeginTransaction())
                    {
                        FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                        Factura notaCredito = facMgr.AnularFactura(facturaID, obs, serieDocumentoExtorno, numeroDocumentomExtorno);

                        ctx.SaveChanges();

                        transaction.Commit();

                        return notaCredito;
                    }
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Deletes a suspended invoice with its sold voucher and unlinks its remitos, as
        /// ReanudarFactura does. It returns true when the invoice was found and deleted, false when
        /// no invoice has that id. A null argument throws ArgumentNullException.
        /// </summary>
        public bool EliminarFacturaSuspendida(EntityID<Factura> factura)
        {
            try
            {
                if (factura == null)
                    throw new ArgumentNullException("factura");

                using (MileLioEntities ctx = CreateNewContext())
                {
                    var fact = ctx.EmptyFacturaSet.Include(x => x.ValeVendido).
                            SingleOrDefault(x => x.IDDocumento == factura.ID);

                    // Loads the lines with promotions and the remitos into the context so the
                    // delete below has them.
                    ctx.LoadPropertiesIfNull(fact, x => x.Lineas[0].PromocionesAplicadas);
                    ctx.LoadPropertiesIfNull(fact, x => x.Remitos);
                    if (fact != null)
                    {
                        if (fact.ValeVendido != null)
                            ctx.DeleteObject(fact.ValeVendido);

                        // Only the links are removed; the remito rows themselves are not deleted.
                        fact.Remitos.Clear();

                        ctx.DeleteObject(fact);

                        ctx.SaveChanges();
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Printing only; nothing is saved. The flag passes through and asks for one ticket per
        /// article.
        /// </summary>
        public void ImprimirTicketCambio(EntityID<Factura> factura, bool imprimir1PorArticulo)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                    facMgr.ImprimirTicketCambio(factura, imprimir1PorArticulo);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Prints the card voucher for the given payment of the invoice; no SaveChanges.
        /// </summary>
        public void ImprimirVoucherTC(IFactura factura, IFacturaMedioPagoTC medioPagoTC)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);
                    
                    facMgr.ImprimirVoucherTC(factura, medioPagoTC);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Loads a single credit card payment by id through FacturacionMgr.
        /// </summary>
        public FacturaMedioPago GetMedioPagoTarjetaCredito(EntityID<FacturaMedioPago> id, QueryHelper qHelper = null)
        {
            var ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facmgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facmgr.GetMedioPagoTarjetaCredito(id);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Passes this POS's IDPOS, so the last document of the type is looked up for this
        /// terminal.
        /// </summary>
        public DocReimprimir GetUltimoDocumentoCreado(TipoDocumento tipoDocumento, QueryHelper qHelper = null)
        {
            var ctx = GetContext(qHelper);

            try
            {
                var mgr = new DocumentoCommonMgr(ctx, CallerUser, Empresa, Sucursal);

                return mgr.GetUltimoDocumentoCreado(tipoDocumento, Pos.IDPOS);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }


        /// <summary>
        /// Returns only an id, for the last printed invoice on this POS, either returns or regular
        /// sales as the flag selects.
        /// </summary>
        public EntityID<Factura> GetUltimaFacturaImpresaEnPos(bool facturaEsDevolucion, QueryHelper qHelper = null)
        {
            var ctx = GetContext(qHelper);

            try
            {
                var mgr = new DocumentoCommonMgr(ctx, CallerUser, Empresa, Sucursal);

                return mgr.GetUltimaFacturaImpresaEnPos(facturaEsDevolucion, Pos.GetEntityID());
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Lists the numbered forms used by the document with the given internal series and number
        /// on this POS.
        /// </summary>
        public List<SerieNumero> GetFormulariosDocumento(EntityID<TipoDocumento> tipoDoc, string serieInterna, long numeroIntenro, QueryHelper qHelper = null)
        {
            var ctx = GetContext(qHelper);

            try
            {
                var mgr = new DocumentoCommonMgr(ctx, CallerUser, Empresa, Sucursal);

                return mgr.GetFormulariosDocumento(tipoDoc, serieInterna, numeroIntenro, Pos.IDPOS);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }


        /// <summary>
        /// The manager changes the date on the manual invoice, and one SaveChanges stores it.
        /// </summary>
        public void UpdateFechaFacturaManual(EntityID<Factura> facturaID, DateTime fechaDocumento)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    new FacturacionMgr(ctx, CallerUser, Sucursal, Pos).UpdateFechaFacturaManual(facturaID, fechaDocumento);

                    ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Asks whether the cash box of this POS holds temporary invoices.
        /// </summary>
        public bool AreFacturasTemporalesEnCajaDelPos()
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    return new FacturacionMgr(ctx, CallerUser, Sucursal, Pos).AreFacturasTemporalesEnCajaDelPos();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Passes true to the manager, matching this method's name: the last temporary invoice of
        /// the current POS.
        /// </summary>
        public EntityID<Factura> UltimoIDFacturaTempDePosActual()
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                    return facMgr.UltimoIDFacturaTemp(true);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Finds a card payment by its transaction document string.
        /// </summary>
        public FacturaMedioPago SearchMedioPagoTC(string docTransact, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                 FacturacionMgr facMgr = new FacturacionMgr(ctx, this.CallerUser, this.Sucursal, this.Pos);
                 return facMgr.SearchMedioPagoTC(docTransact);
            }
            catch(Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Asks the manager whether suspended invoices exist, using its transact-specific variant
        /// of the check.
        /// </summary>
        public bool AreFacturasSuspendidasTransact(QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                FacturacionMgr facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.AreFacturasSuspendidasTransact();
            }
            catch(Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Loads the customer with its category's price list, the price lists of the category's
        /// branches, and its external-system accounts. Then it loads the extra data for the runtime
        /// subtype: addresses and loyalty cards for retail, company addresses for wholesale, and
        /// employee type for an employee. If no customer matches, none of the type tests pass and
        /// null is returned.
        /// </summary>
        public Cliente GetClienteForFacturacion(long idCliente, QueryHelper qHelper)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                Cliente cli = ctx.ClienteSet.Include(x => x.CategoriaCliente.ListaPrecio)
                                .Include(x => x.CategoriaCliente.Sucursales[0].ListaPrecio)
                                .Include(x => x.CuentasSistExterno[0].SistemaExterno)
                                .Where(x => x.IDCliente == idCliente).FirstOrDefault();

                if (cli is ClienteRetail)
                {
                    ctx.LoadPropertiesIfNull(cli as ClienteRetail, x => x.Direcciones);
                    
                    ctx.LoadPropertiesIfNull(cli as ClienteRetail, x => x.Fidelizaciones[0].TarjetaFidelizacion);
                }
                else if (cli is ClienteMayorista)
                {
                    ctx.LoadPropertiesIfNull(cli as ClienteMayorista, x => x.DatosEmpresa.Direcciones[0].Direccion);
                }
                else if (cli is Empleado)
                {
                    ctx.LoadPropertiesIfNull(cli as Empleado, x => x.TipoEmpleado);
                }

                return cli;
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }


        /// <summary>
        /// The two flags decide whether cancelled and already used vouchers are included for the
        /// given identity document.
        /// </summary>
        public List<ValeSelectionData> GetVales(string documentoIdentidad, bool includeCancelados, bool includeUtilizados)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    DocumentoMgr docMgr = new DocumentoMgr(ctx, CallerUser, Sucursal, Pos);

                    return docMgr.GetVales(documentoIdentidad, includeCancelados, includeUtilizados);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Passes null as the SerieNumero, so the manager gets no pre-assigned number. Note that
        /// the manager's argument order is currency, amount, date, unlike this method's. There is
        /// no SaveChanges here.
        /// </summary>
        public Vale CreateVale(EntityID<Cliente> idCliente, DateTime fechaDoc, EntityID<Moneda> idMoneda, decimal montoIVAInc, EntityID<TipoDocumento> idTipoDoc, QueryHelper qHelper)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                DocumentoMgr docMgr = new DocumentoMgr(ctx, CallerUser, Sucursal, Pos);

                SerieNumero numero = null;
                return docMgr.CreateVale(idCliente, idMoneda, montoIVAInc, fechaDoc, idTipoDoc, numero);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }


        /// <summary>
        /// Unlike CreateVale, the caller provides the invoice and the form number; there is no
        /// SaveChanges here either.
        /// </summary>
        public Vale CreateValeManual(Factura factura, EntityID<Moneda> idMoneda, EntityID<TipoDocumento> idTipoDoc, decimal monto, SerieNumero numero, QueryHelper qHelper)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                DocumentoMgr docMgr = new DocumentoMgr(ctx, CallerUser, Sucursal, Pos);

                return docMgr.CreateValeManual(factura, idMoneda, idTipoDoc, monto, numero);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Asks whether an expired voucher may still be used automatically.
        /// </summary>
        public bool CanUseValeVencidoAutomaticamente(Vale vale)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    DocumentoMgr docMgr = new DocumentoMgr(ctx, CallerUser, Sucursal, Pos);

                    return docMgr.CanUseValeVencidoAutomaticamente(vale);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Lists every cash box of the current branch.
        /// </summary>
        public List<Caja> GetAllCajasDeSucursal(QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                ConfiguracionMgr cMgr = new ConfiguracionMgr(ctx, CallerUser, Sucursal, Pos);

                return cMgr.GetAllCajasDeSucursal();
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Compensates between payment methods. Every resulting movement is saved in one
        /// SaveChanges, has AcceptChanges called, and is returned.
        /// </summary>
        public List<MovimientoCaja> CompensarMediosPago(EntityID<TipoMedioPago> medioPago, EntityID<Moneda> moneda, EntityID<PlanPagos> planPagos, decimal monto, string descripcion, List<CompensacionMedioPagoItem> items)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    var facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);
                    var movs = facMgr.CompensarMediosPago(medioPago, moneda, planPagos, monto, descripcion, items);

                    ctx.SaveChanges();

                    movs.ForEach(x => x.AcceptChanges());

                    return movs;
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Only builds the DTO for a new cash count of the given type; nothing is saved here.
        /// </summary>
        public ArqueoCajaDTO CreateNewArqueoCaja(TipoArqueo tipoArqueoCaja, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                var facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.CreateNewArqueoCaja(tipoArqueoCaja);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Saves a cash count in a transaction. If the notification manager creates a notification
        /// about differences for it, the count is marked as sent to audit and saved again, before
        /// the single Commit.
        /// </summary>
        public ArqueoCaja SaveArqueoCaja(ArqueoCajaDTO arqueo, bool deleteFacturasSuspendidas)
        {
            // Declared outside the try so the catch can pass it to HandleException; it is still
            // null if the failure happened before the manager returned.
            ArqueoCaja nuevoArqueo = null;
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    if (ctx.Connection.State != System.Data.ConnectionState.Open)
                        ctx.Connection.Open();

                    using (var transaction = ctx.Connection.BeginTransaction())
                    {
                        var facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                        nuevoArqueo = facMgr.SaveArqueoCaja(arqueo, deleteFacturasSuspendidas);

                        ctx.SaveChanges();

                        // Runs after the first SaveChanges, so the notification manager sees the
                        // stored cash count.
                        var not = new NotificacionesCommonMgr(ctx, CallerUser, Empresa, Sucursal).CreateNotificacionAperturaCierreCajaConDiferencias(nuevoArqueo);
                        if (not != null)
                        {
                            // StartTracking must come before setting EstadoAuditoria so the change
                            // is recorded and applied by ApplyChanges.
                            nuevoArqueo.StartTracking();
                            nuevoArqueo.EstadoAuditoria = EstadoAuditoria.ENVIADO_A_AUDITAR;
                            ctx.ApplyChanges(nuevoArqueo);
                            ctx.SaveChanges();
                        }

                        transaction.Commit();
                    }
                    return nuevoArqueo;
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex, nuevoArqueo);
            }
        }


        public bool IsCajaDelPOSAbierta(QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                var facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                return facMgr.IsCajaDelPOSAbierta();
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Records the hand-over of the listed cash closings with date and comments, saved in one
        /// SaveChanges.
        /// </summary>
        public void SaveEntregasCajas(List<EntityID<ArqueoCaja>> cierresCaja, DateTime fecha, string comentarios)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    var facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                    facMgr.SaveEntregasCajas(cierresCaja, fecha, comentarios);

                    ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Asks whether cash counts with differences remain unaudited.
        /// </summary>
        public bool HayArqueosConDiferenciasNoAuditados()
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    var facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                    return facMgr.HayArqueosConDiferenciasNoAuditados();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Fills the given DTO in place with values from the last cash count; nothing is saved and
        /// nothing is returned.
        /// </summary>
        public void AddValoresUltimoArqueoToNewArqueo(ArqueoCajaDTO newArqueo)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    var facMgr = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos);

                    facMgr.AddValoresUltimoArqueoToNewArqueo(newArqueo);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Starts the replication sync agent, forwarding status events to the given handler; the
        /// flag selects complete verbose output.
        /// </summary>
        public void InvokeReplicationSyncAgent(StatusEventHandler statusHanlder, bool outputVervoseLevelComplete)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    ReplicationMgr repMgr = new ReplicationMgr(ctx, CallerUser, Empresa, Sucursal);

                    repMgr.InvokeReplicationSyncAgent(statusHanlder, outputVervoseLevelComplete);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Returns the summary of the last merge replication session.
        /// </summary>
        public MergeSessionSummary GetLastMergeSessionStatus()
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    ReplicationMgr repMgr = new ReplicationMgr(ctx, CallerUser, Empresa, Sucursal);

                    return repMgr.GetLastMergeSessionStatus();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        #region Excepciones para Empleados

        /// <summary>
        /// This application may not save employees, so the override always throws
        /// ErrorDeProgramacionException, without passing through HandleException.
        /// </summary>
        public override void SaveEmpleado(MileLio.Entities.Empleado e)
        {
            throw new ErrorDeProgramacionException("No se puede llamar guardar un Empleado en esta aplicación");
        }

        /// <summary>
        /// Lists employee exceptions for the current branch, filtered by employee, employee type
        /// and an optional date range.
        /// </summary>
        public List<SucursalEmpleadosVar> GetExcepcionesEmpleado(EntityID<Empleado> empleado, EntityID<TipoEmpleado> tipoEmpleado, DateTime? fechaDesde, DateTime? fechaHasta, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                return new SucursalCommonMgr(ctx, CallerUser, Empresa, Sucursal).GetExcepcionesEmpleado(empleado, tipoEmpleado, fechaDesde, fechaHasta);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Creates an exception for the current branch: ApplyChanges, SaveChanges and AcceptChanges
        /// store it and give it its ID, then the row is read back by that ID and the freshly loaded
        /// entity is returned instead of the constructed one.
        /// </summary>
        public SucursalEmpleadosVar SaveExcepcionEmpleado(EntityID<Empleado> empleado, EntityID<TipoEmpleado> tipoEmpleado, DateTime desde, DateTime? hasta, string comentarios)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    var excepcion = new SucursalEmpleadosVar()
                                        {
                                            IDSucursal = Sucursal.ID, IDEmpleado = empleado.ID, IDTipoEmpleado = tipoEmpleado.ID, 
                                            VigenciaDesde = desde, VigenciaHasta = hasta, Comentarios = comentarios
                                        };

                    ctx.ApplyChanges(excepcion);
                    ctx.SaveChanges();
                    excepcion.AcceptChanges();

                    excepcion = ctx.SucursalEmpleadosVarSet.Where(x => x.IDSucursalEmpleadosVar == excepcion.ID).First();

                    return excepcion;
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// ApplyChanges attaches the detached object to the new context so DeleteObject can mark
        /// it, and SaveChanges then removes the row.
        /// </summary>
        public void DeleteExcepcionEmpleado(SucursalEmpleadosVar excepcion)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    ctx.ApplyChanges(excepcion);
                    ctx.DeleteObject(excepcion);
                    ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        #endregion Excepciones para Empleados

        /// <summary>
        /// Builds the credit card validator for this POS. The config takes the voucher printer
        /// mapped to the POS, shop data, validation codes for company, branch and POS, and two
        /// branch parameters. The VALIDADOR_TX_CREDITO parameter then picks the implementation by
        /// its value code: the TransAct code gives TransActWrapper, "MOC_CREDIT_VALIDATOR" gives
        /// MOCCreditValidator, and any other code throws with the value's name.
        /// </summary>
        public CreditValidator CreateCreditValidator(bool editable = false)
        {
            try
            {
                var mapeo = GetMapeoImpresoraVouchersTC(Pos.ID);
                // editable allows changing the amount, installments, currency and plan; the
                // operation can never be changed. When Telefono1 is blank, DirTelImpresion ends in
                // " - Tel: " with nothing after it.
                var config = new CreditValidatorConfig()
                                 {
                                     ImrimirTransaccion = true,
                                     NombreImpresora = mapeo.NombreImpresoraSistema,
                                     NombreComercio = Sucursal.Nombre,
                                     NroRegistroImpositivo = Empresa.NroRegImpositivo,
                                     DirTelImpresion = Sucursal.Direccion.ToString() + " - Tel: " + (!StringUtils.IsNullOrWhiteSpace(Sucursal.Telefono1) ? Sucursal.Telefono1 : ""),
                                     Empresa = Empresa.CodigoValidacionTC,
                                     Sucursal = Sucursal.CodigoValidacionTC,
                                     Caja = Pos.CodigoValidacionTC,
                                     DireccionIPServidorCentral = GetValorParametro(Sucursal, ParametrosCodes.SERVER_SWITCH_FINANCIERO).ValorPrimitivo,
                                     RutaArchivoConexion = GetValorParametro(Sucursal, ParametrosCodes.RUTA_ARCH_CONECION_VAL_TC).ValorPrimitivo,
                                     ModificarMonto = editable,
                                     ModificarCuota = editable,
                                     ModificarMoneda = editable,
                                     ModificarPlan = editable,
                                     ModificarOperacion = false
                                 };

                ParametroInst param = null;
                using (var ctx = CreateNewContext())
                {
                    param = new ConfiguracionCommonMgr(ctx, CallerUser, Empresa, Sucursal).GetValorParametro(Sucursal, ParametrosCodes.VALIDADOR_TX_CREDITO, true);
                }

                // A missing validator parameter raises a FORMATTED BusinessException naming the
                // parameter code.
                if (param == null)
                    throw new BusinessException(String.Format(ExceptionsMsgs.ParameterNotConfigured, ParametrosCodes.VALIDADOR_TX_CREDITO), ExceptionType.FORMATTED);

                if (param.GetLOV().Codigo == ParametrosValues.VALIDADOR_TX_CREDITO_TransAct)
                    return new MileLio.CreditValidation.TransAct.TransActWrapper(config);
                else if(param.GetLOV().Codigo == "MOC_CREDIT_VALIDATOR")
                    return new MileLio.CreditValidation.MOC.MOCCreditValidator(config);
                else
                    throw new ErrorDeProgramacionException("No se definió el tipo de validador financiero para el parámetro: " + param.GetLOV().Valor);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Sets the returned date on a card payment to DateTime.Now (local time). StartTracking
        /// comes first so the change is recorded. An id with no matching row raises
        /// ArgumentNullException naming medioPago.
        /// </summary>
        public void SetMPTarjetaCreditoDevuleto(EntityID<FacturaMedioPago> medioPago)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    FacturaMedioPago mp = ctx.EmptyFacturaMedioPagoSet.SingleOrDefault(x => x.IDFacturaMediopago == medioPago.ID);

                    if (mp == null)
                        throw new ArgumentNullException("medioPago");

                    mp.StartTracking();

                    mp.TarjetaCreditoFechaDevuelto = DateTime.Now;

                    ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Looks up the bank and card identification for a BIN; context lifetime follows qHelper.
        /// </summary>
        public IdentificacionTarjetaBanco CheckBINTarjeta(string bin, QueryHelper qHelper)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                ConfiguracionMgr cmgr = new ConfiguracionMgr(ctx, CallerUser, Sucursal, Pos);
                return cmgr.CheckBINTarjeta(bin);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Stores a BIN with its bank, card, country and card-number length, in one SaveChanges.
        /// </summary>
        public void SaveIdentificacionTarjetaBanco(EntityID<Banco> banco, EntityID<TarjetaCredito> tarjeta, EntityID<Pais> pais, string bin, int largoNumero)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    ConfiguracionMgr cmgr = new ConfiguracionMgr(ctx, CallerUser, Sucursal, Pos);

                    cmgr.SaveIdentificacionTarjetaBanco(banco, tarjeta, pais, bin, largoNumero);


                    ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Passes every filter through to DocumentoMgr, including the nullable status and dates and
        /// the wholesale customer.
        /// </summary>
        public List<RemitoSelectionData> GetRemitosNoFacturadosByFilter(EntityID<TipoDocumento> tipoDoc, EntityID<Deposito> depositoOrigen, EntityID<Sucursal> sucursalDestino,
                                                                        EstadoRemito? estado, DateTime? envioDesde, DateTime? envioHasta, EntityID<ClienteMayorista> cliente)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    DocumentoMgr docMgr = new DocumentoMgr(ctx, CallerUser, Sucursal, Pos);

                    return docMgr.GetRemitosNoFacturadosByFilter(tipoDoc, depositoOrigen, sucursalDestino, estado, envioDesde, envioHasta, cliente);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Tells whether the remitos can be billed. It returns true at once when the company has a
        /// default payment term. Otherwise it returns true only if every id matches a remito of a
        /// wholesale customer and each such customer has a default term. For example, 3 ids where
        /// one belongs to a retail customer give 2 customers, so false. Duplicate ids make the
        /// counts differ, so [5, 5] gives false. An empty list gives true.
        /// </summary>
        public bool TryFacturarRemitos(List<EntityID<Remito>> remitos)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    if (this.Empresa.IDTerminoPagoDefault.HasValue)
                        return true;

                    var remitosIds = remitos.Select(x => x.ID).ToList();

                    var clientes = ctx.EmptyRemitoSet.Where(x => remitosIds.Contains(x.IDDocumento) && x.Cliente is ClienteMayorista).Select(x => (x.Cliente as ClienteMayorista)).ToList();

                    return remitosIds.Count == clientes.Count && clientes.TrueForAll(x => x.IDTerminoPagoDefault.HasValue);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Bills a remito in one transaction. The manager creates the invoice, promotions are run
        /// with the business variables in effect on the invoice date, the applied promotions are
        /// attached and saved, and the invoice is printed only when imprimir is true and it was not
        /// left suspended. Printing happens before Commit, so a printing failure rolls back the
        /// invoice.
        /// </summary>
        public void FacturarRemito(EntityID<Remito> remito, EntityID<TipoDocumento> tipoDocFactura, bool dejarFacturaSuspendida, bool imprimir, EntityID<Moneda> moneda, EntityID<ListaPrecio> listaPrecios, List<PromocionEnGrupo> promocionesAAplicar, EntityID<TerminoPago> terminoPago, string descripcionTermiosPagos)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    if (ctx.Connection.State != System.Data.ConnectionState.Open)
                        ctx.Connection.Open();

                    using (var transaction = ctx.Connection.BeginTransaction())
                    {
                        Factura factura = new FacturacionMgr(ctx, CallerUser, Sucursal, Pos).FacturarRemito(remito, tipoDocFactura, moneda, listaPrecios, terminoPago, dejarFacturaSuspendida, descripcionTermiosPagos);

                        var vars = GetEffectiveVariablesNegocio(factura.FechaDocumento);

                        var result = new PromocionesCommonMgr(ctx, CallerUser, Empresa, Sucursal).EjecutarPromociones(factura, promocionesAAplicar, vars);

                        // Applied promotions, both invoice-level and per line, are applied to the
                        // context one by one so the SaveChanges below stores them.
                        foreach (var promo in factura.PromocionesAplicadas)
                        {
                            ctx.ApplyChanges(promo);
                        }

                        foreach (var linea in factura.Lineas)
                        {
                            foreach (var promo in linea.PromocionesAplicadas)
                            {
                                ctx.ApplyChanges(promo);
                            }
                        }

                        ctx.SaveChanges();

                        if (imprimir && !factura.Suspendida)
                            this.PrintFactura(ctx, factura.ID, Pos.GetEntityID(), false);

                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Returns the latest check-in or check-out record of the user.
        /// </summary>
        public EntradaSalida GetUltimoRegistroEntradaSalida(EntityID<Usuario> usuario, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                SeguridadCommonMgr segMgr = new SeguridadCommonMgr(ctx, CallerUser, Empresa, Sucursal);

                return segMgr.GetUltimoRegistroEntradaSalida(usuario);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Returns the user's latest check-in and check-out records, as a list.
        /// </summary>
        public List<EntradaSalida> GetUltimosRegistrosEntradaSalida(EntityID<Usuario> usuario, QueryHelper qHelper = null)
        {
            MileLioEntities ctx = GetContext(qHelper);

            try
            {
                SeguridadCommonMgr segMgr = new SeguridadCommonMgr(ctx, CallerUser, Empresa, Sucursal);

                return segMgr.GetUltimosRegistrosEntradaSalida(usuario);
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
            finally
            {
                DisposeIfNeeded(qHelper, ctx);
            }
        }

        /// <summary>
        /// Stores a check-in or check-out of the user at the given time, in one SaveChanges.
        /// </summary>
        public void SaveEntradaSalida(EntityID<Usuario> usuario, DateTime hora)
        {
            try
            {
                using (MileLioEntities ctx = CreateNewContext())
                {
                    SeguridadCommonMgr segMgr = new SeguridadCommonMgr(ctx, CallerUser, Empresa, Sucursal);

                    segMgr.SaveEntradaSalida(usuario, hora);
                    ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Builds a preview report for a document. It uses the local printer mapping of this POS
        /// for the document's type, which must exist and be set to report printing, and then loads
        /// the report layout it points to. A mapping without a layout id makes Value throw
        /// InvalidOperationException.
        /// </summary>
        public XtraReport DocumentPrintPreview(Documento documento)
        {
            try
            {
                using (var ctx = CreateNewContext())
                {
                    var lista = GetMapeoImpresoraLocal(Pos.GetEntityID());

                    var mapeoImpresora = lista.Where(x => x.IDTipoDocumento == documento.ReferenceID(y => y.TipoDocumento)).FirstOrDefault();

                    if (mapeoImpresora == null || !mapeoImpresora.IsImpresionReporte)
                        throw new BusinessException(String.Format(ExceptionsMsgs.DocumentoPrintPreview_ReportNotConfigured, documento.TipoDocumento.Nombre), ExceptionType.FORMATTED);

                    var reporteLay = ctx.EmptyReporteLayoutSet.Where(x => x.IDReporteLayout == mapeoImpresora.IDReporteLayout.Value).FirstOrDefault();

                    var rep = new DocumentoCommonMgr(ctx, CallerUser, Empresa, Sucursal).CreateDocumentReport(reporteLay, documento);
                    return rep;
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Switches the numbered form to a new series and number, and stores the change with one
        /// SaveChanges.
        /// </summary>
        public void CambioLibreta(EntityID<MileLio.Entities.FormularioNumerador> form, string serie, long numero)
        {
            try
            {
                using (var ctx = CreateNewContext())
                {
                    new DocumentoMgr(ctx, CallerUser, Sucursal, Pos).CambioLibreta(form, serie, numero);

                    ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Lists the numbered forms of this POS's documents that match the given parameter value
        /// code.
        /// </summary>
        public List<MileLio.Entities.FormularioNumerador> GetFormulariosDeDocumentosPOS(string codigoValorParam)
        {
            try
            {
                using (var ctx = CreateNewContext())
                {
                    return new ConfiguracionCommonMgr(ctx, this.CallerUser, Empresa, Sucursal).GetFormulariosDeDocumentosPOS(Pos.GetEntityID(), codigoValorParam);
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }
    }
}
