/*
 * Document operations for the current POS and branch: the POS menu of document types, voucher
 * (vale) lookup and creation, search of unbilled delivery notes (remitos) and form-book numbering.
 * GetConfiguracionMenu also feeds the default-invoice-type helper. CreateVale numbers the voucher
 * through DocumentoCommonMgr unless a series and number are given, and it is the only method here
 * that calls SaveChanges. CreateValeManual wraps it with the invoice's client and date, and
 * CambioLibreta only applies changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Common.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Branch.BL
{
    public class DocumentoMgr : BranchBLManager
    {
        public DocumentoMgr(MileLioEntities context, Usuario usuario, Sucursal sucursal, POS pos)
            : base(context, usuario, sucursal, pos)
        {
        }

        #region Menu de tipos de documento

        /// <summary>
        /// A null onlyTiposDocManual skips the Manual filter; true or false keeps only manual or
        /// only non-manual types, and results follow Orden.
        /// </summary>
        internal List<ConfiguracionMenuPOS> GetConfiguracionMenu(TipoDoc tipoDoc, bool includeTipoDocumentoImage, bool? onlyTiposDocManual)
        {
            var query = Context.EmptyConfiguracionMenuPOSSet.Include(x => x.TipoDocumento);
            // The document type's image is loaded only when requested.
            if (includeTipoDocumentoImage)
                query = query.Include(x => x.TipoDocumento.Imagen);
            return query.Where(x => x.IDPOS == Pos.IDPOS && x.TipoDoc == tipoDoc
                                    && (!onlyTiposDocManual.HasValue || x.TipoDocumento.Manual == onlyTiposDocManual.Value))
                .OrderBy(x => x.Orden).ToList();
        }

        // El marcado por defecto en el menu de facturas del POS; si no hay, el primero
        internal ConfiguracionMenuPOS GetTipoDocumentoDefaultForFacturacion()
        {
            // The menu is already a list, so this sort runs in memory and is stable: EsDefault
            // true comes first, and entries that tie keep their Orden order. An empty menu gives
            // null.
            return GetConfiguracionMenu(TipoDoc.Factura, false, null).OrderByDescending(x => x.EsDefault).FirstOrDefault();
        }

        // De los tipos dados, aquel cuya ultima factura impresa en este POS es la mas reciente
        internal TipoDocumento GetLastTipoDocumentoImpreso(List<TipoDocumento> tiposDoc)
        {
            // The ids are put in a list so the Contains in the next query can be sent to the
            // database as a set test.
            var ids = tiposDoc.Select(x => x.IDTipoDocumento).ToList();
            // Only printed invoices of this POS count; the cast to long? makes "no printed
            // invoice" come back as null instead of 0.
            var idUltimo = Context.EmptyFacturaSet.Where(x => x.IDPOS == Pos.IDPOS && x.FechaImpresion.HasValue && ids.Contains(x.IDTipoDocumento))
                .OrderByDescending(x => x.FechaImpresion).Select(x => (long?)x.IDTipoDocumento).FirstOrDefault();
            // A null id matches no type, so this returns null when none of the given types has
            // printed an invoice.
            return tiposDoc.FirstOrDefault(x => x.IDTipoDocumento == idUltimo);
        }

        #endregion

        #region Vales

        internal List<ValeSelectionData> GetVales(string documentoIdentidad, bool includeCancelados, bool includeUtilizados)
        {
            // Vouchers with no client are excluded, and the identity document must match exactly;
            // cancelled and used ones are dropped unless the flags ask for them.
            return Context.EmptyValeSet.FilterEmpresaAndBorrados(Empresa)
                .Where(x => x.Cliente != null && x.Cliente.DocumentoIdentidad == documentoIdentidad
                            && (includeCancelados || !x.FechaCancelacion.HasValue) && (includeUtilizados || !x.Utilizado))
                .OrderBy(x => x.FechaDocumento)
                .Select(x => new ValeSelectionData
                {
                    ID = x.IDDocumento,
                    Nombre = x.TipoDocumento.Nombre + " " + x.SerieYNroInterno,
                    FechaDocumento = x.FechaDocumento,
                    Monto = x.Monto,
                    Moneda = x.Moneda.Nombre,
                    Utilizado = x.Utilizado,
                    Cancelado = x.FechaCancelacion.HasValue
                }).ToList();
        }

        // Numerado en la serie de su tipo de documento, salvo que se de la serie y numero
        internal Vale CreateVale(EntityID<Cliente> idCliente, EntityID<Moneda> idMoneda, decimal montoIVAInc, DateTime fechaDoc, EntityID<TipoDocumento> idTipoDoc, SerieNumero numero)
        {
            // An unknown document type throws before anything is created.
            TipoDocumento tipoDoc = Context.EmptyTipoDocumentoSet.SingleOrDefault(x => x.IDTipoDocumento == idTipoDoc.ID);
            if (tipoDoc == null)
                throw new EntityNotFoundException(typeof(TipoDocumento), idTipoDoc.ID);
            var vale = new Vale
            {
                IDTipoDocumento = tipoDoc.IDTipoDocumento,
                IDEmpresa = Empresa.IDEmpresa,
                IDSucursal = Sucursal.IDSucursal,
                IDCliente = idCliente == null ? null : (long?)idCliente.ID,
                IDMoneda = idMoneda.ID,
                IDImpuestoIVA = Empresa.IDImpuestoIVA,
                FechaDocumento = fechaDoc,
                Monto = montoIVAInc,
                SerieInterna = numero != null ? numero.Serie : tipoDoc.SerieInterna,
                NumeroInterno = numero != null ? numero.Numero
                    : new DocumentoCommonMgr(Context, CallerUser, Empresa, Sucursal).GetSiguienteNumeroInterno(tipoDoc)
            };
            Context.ApplyChanges(vale);
            // SaveChanges commits the voucher along with any other changes already pending in the
            // shared context.
            Context.SaveChanges();
            return vale;
        }

        internal Vale CreateValeManual(Factura factura, EntityID<Moneda> idMoneda, EntityID<TipoDocumento> idTipoDoc, decimal monto, SerieNumero numero)
        {
            // The client reference and the document date come from the invoice.
            return CreateVale(factura.GetReferenceEntityID<Cliente>(x => x.Cliente), idMoneda, monto, factura.FechaDocumento, idTipoDoc, numero);
        }

        // Un vale vencido se acepta automaticamente durante los dias de gracia de su tipo de documento
        internal bool CanUseValeVencidoAutomaticamente(Vale vale)
        {
            // The type is loaded only when it is not loaded yet, since its grace days are needed.
            Context.LoadPropertiesIfNull(vale, x => x.TipoDocumento);
            // A voucher with no expiry is always accepted. Example: expiry on the 10th with 3
            // grace days is accepted through the 13th; the time of day is dropped first.
            return !vale.FechaVencimiento.HasValue
                   || vale.FechaVencimiento.Value.Date.AddDays(vale.TipoDocumento.DiasGraciaVencimiento) >= DateTime.Today;
        }

        #endregion

        #region Remitos y formularios

        internal List<RemitoSelectionData> GetRemitosNoFacturadosByFilter(EntityID<TipoDocumento> tipoDoc, EntityID<Deposito> depositoOrigen, EntityID<Sucursal> sucursalDestino,
                                                                          EstadoRemito? estado, DateTime? envioDesde, DateTime? envioHasta, EntityID<ClienteMayorista> cliente)
        {
            DateTime? desde = envioDesde.HasValue ? DateTimeUtil.GetDateFloor(envioDesde.Value) : (DateTime?)null;
            DateTime? hasta = envioHasta.HasValue ? DateTimeUtil.GetDateCeiling(envioHasta.Value) : (DateTime?)null;
            // Only remitos not linked to an invoice are kept; each null filter argument disables
            // its condition.
            return Context.EmptyRemitoSet.FilterEmpresaAndBorrados(Empresa)
                .Where(x => x.IDFactura == null
                            && (tipoDoc == null || x.IDTipoDocumento == tipoDoc.ID)
                            && (depositoOrigen == null || x.IDDepositoOrigen == depositoOrigen.ID)
                            && (sucursalDestino == null || x.IDSucursalDestino == sucursalDestino.ID)
                            && (!estado.HasValue || x.Estado == estado.Value)
                            && (!desde.HasValue || x.FechaEnvio >= desde.Value)
                            && (!hasta.HasValue || x.FechaEnvio <= hasta.Value)
                            && (cliente == null || x.IDCliente == cliente.ID))
                .OrderBy(x => x.FechaEnvio)
                .Select(x => new RemitoSelectionData
                {
                    ID = x.IDDocumento,
                    Nombre = x.TipoDocumento.Nombre + " " + x.SerieYNroInterno,
                    FechaEnvio = x.FechaEnvio,
                    Cliente = x.Cliente == null ? null : x.Cliente.FullNombre,
                    Estado = x.Estado
                }).ToList();
        }

        // Nueva libreta de formularios: su serie, y su numero es el siguiente a usar
        internal void CambioLibreta(EntityID<FormularioNumerador> form, string serie, long numero)
        {
            // The numerator must belong to this POS; one from another POS is treated as not found.
            FormularioNumerador numerador = Context.EmptyFormularioNumeradorSet.SingleOrDefault(x => x.IDFormularioNumerador == form.ID && x.IDPOS == Pos.IDPOS);
            if (numerador == null)
                throw new EntityNotFoundException(typeof(FormularioNumerador), form.ID);
            numerador.StartTracking();
            numerador.Serie = serie;
            // UltimoNumero holds the last number used, so a new book starting at 501 stores 500.
            numerador.UltimoNumero = numero - 1;
            Context.ApplyChanges(numerador);
        }

        #endregion
    }
}
