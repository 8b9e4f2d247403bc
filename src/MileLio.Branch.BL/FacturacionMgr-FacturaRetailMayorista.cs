/*
 * Creates retail and wholesale invoices and carries cash-count values forward from the last count
 * into a new one. Both invoice paths end in CreateFacturaPrivate with their TipoFactura; wholesale
 * passes no manual vale and zero change. A manually entered retail invoice is first flagged, then
 * checked for a duplicate serie/number, then checked for number/date order when the branch
 * parameter enables it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Common.BL;
using MileLio.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;

namespace MileLio.Branch.BL
{
    public partial class FacturacionMgr : BranchBLManager
    {

        #region Arqueo

        /// <summary>
        /// Walks every value of the latest count before the new count's date for the same till,
        /// reusing or adding a matching value in newArqueo and copying its MontoReal.
        /// </summary>
        internal void AddValoresUltimoArqueoToNewArqueo(ArqueoCajaDTO newArqueo)
        {
            /* busco el ultimo arqueo para saber que valores hay y cargarlos en 0 en el nuevo */
            ArqueoCaja ultimoArqueo = new FacturacionCommonMgr(Context, base.CallerUser, Empresa, Sucursal)
                .GetUltimoArqueoCajaAntesDeFecha(null, newArqueo.Caja.GetEntityID(), newArqueo.Fecha);

            /* busco todos los PP añadidos x el ultimo arqueo que existan para hacer el include
             * (si no se trae los planes de pago q existan en los asientos de la facturacion de cada uno de los valores) */
            var planesPagoACargar = ultimoArqueo.Valores
                .Where(x => x.IDPlanPagos.HasValue)
                .Select(x => x.IDPlanPagos)
                .ToList();
            // The query's result is discarded; running it only makes the payment plans tracked by
            // the context, so the valor.PlanPagos reads below resolve.
            if (planesPagoACargar.Any())
                Context.EmptyPlanPagosSet
                    .Where(x => planesPagoACargar.Contains(x.IDPlanPagos))
                    .ToList();  //sirve para instanciar las entidades en el contexto!

            foreach (var valor in ultimoArqueo.Valores)
            {
                // A value matches only when every key field agrees and it has no manual cash
                // movements, so a value carrying manual movements is never reused and a new entry
                // is added beside it. A null IDTipoMovCajaManual is compared as 0.
                var valorDTO = newArqueo.Valores
                    .Where(x => x.TipoValorArqueo == valor.TipoValorArqueo &&
                        x.PlanPagos.GetPK<long?>() == valor.PlanPagos.GetPK<long?>() &&
                        x.MovimientosCajaManuales.Count == 0 &&
                        x.IDTipoDocVale.GetPK<int?>() == valor.IDTipoDocVale.GetPK<int?>() &&
                        x.Nombre == valor.Nombre &&
                        x.IDTipoMovCajaManual == valor.IDTipoMovCajaManual.GetValueOrDefault() &&
                        x.TipoMedioPago == valor.TipoMedioPago &&
                        x.Moneda.GetPK<int?>() == valor.Moneda.GetPK<int?>())
                    .FirstOrDefault();
                if (valorDTO == null)
                {
                    // The new entry copies only the key fields; MontoReal is set just below for
                    // both new and reused entries.
                    valorDTO = new ArqueoValorCajaDTO
                    {
                        TipoValorArqueo = valor.TipoValorArqueo,
                        PlanPagos = valor.PlanPagos,
                        IDTipoDocVale = valor.IDTipoDocVale,
                        Nombre = valor.Nombre,
                        IDTipoMovCajaManual = valor.IDTipoMovCajaManual.GetValueOrDefault(),
                        TipoMedioPago = valor.TipoMedioPago,
                        Moneda = valor.Moneda
                    };
                    newArqueo.Valores.Add(valorDTO);
                }
                // If two old values match the same entry, the later one wins: amounts 100 then 50
                // leave MontoReal at 50.
                valorDTO.MontoReal = valor.MontoReal;
            }
        }

        #endregion

        /// <summary>
        /// Only manual documents get extra checks before CreateFacturaPrivate; the caller's
        /// manual-document flag decides this, not the invoice's own fields.
        /// </summary>
        internal Common.BL.ParamObjects.ReturnFacturacion CreateFacturaRetail(Factura factura, Vale valeManual, EntityID<FidelizacionCliente> idTarjetaFidelizacion, decimal vueltoMonedaLocal, decimal vueltoMonedaUSD, bool tipoDocumentoManual, bool isAnulacion)
        {
            #region check numero interno de documento manual (ya existe?)
            if (tipoDocumentoManual)
            {
                #region validaciones generales

                // These fields are set before the duplicate check so that check sees the invoice
                // as manual and tied to this branch.
                factura.IngresoManual = true;
                factura.Dato4 = "FACTURA_MANUAL";
                factura.IDSucursal = this.Sucursal.ID;

                // tengo que checkear numero de documento cuando se trata de un documento manual
                var existente = new DocumentoCommonMgr(Context, CallerUser, Empresa, Sucursal)
                    .CheckDocumentoManualExistente(factura);

                if (existente.HasValue)
                {
                    // The type name comes from the loaded navigation if present; otherwise it is
                    // queried by IDTipoDocumento, and First throws if no type exists.
                    string tipoDocumentoNombre = factura.TipoDocumento == null ? Context.EmptyTipoDocumentoSet.Where(x => x.IDTipoDocumento == factura.IDTipoDocumento).Select(x => x.Nombre).First() : factura.TipoDocumento.Nombre;

                    // The message reports the type name, serie, number and the existing value
                    // returned by the check.
                    throw new BusinessException(
                        StringUtils.FormatString(Messages.DocumentoManual_ExisteSerieNumero,
                                tipoDocumentoNombre, factura.SerieInterna, factura.NumeroInterno, existente), ExceptionType.Error);
                }

                CheckFacturaManualSerieNumeroFecha(factura);

                #endregion
            }
            #endregion

            return CreateFacturaPrivate(TipoFactura.Retail, factura, valeManual, idTarjetaFidelizacion, vueltoMonedaLocal, vueltoMonedaUSD, isAnulacion);
        }

        /// <summary>
        /// Rejects a manual invoice whose number breaks the date order of other invoices in the
        /// same branch, document type and serie.
        /// </summary>
        public void CheckFacturaManualSerieNumeroFecha(Factura factura)
        {
            #region docs manuales. la fecha puede ser la de la sesion de caja, o No?

            var paramFecha = new ConfiguracionCommonMgr(Context, CallerUser, Empresa, Sucursal)
                .GetValorParametro(Sucursal, ParametrosCodes.CONTROL_FECHA_DOCUMENTO_MANUAL, true);
            // A missing parameter is a setup error and is raised as ErrorDeProgramacionException
            // rather than a BusinessException.
            if (paramFecha == null)
                throw new ErrorDeProgramacionException("No se definió el parametro 'CONTROL_FECHA_DOCUMENTO_MANUAL'");

            if (paramFecha.GetBoolean())
            {
                // Floor and ceiling of FechaDocumento bound the invoice's date; invoices inside
                // those bounds are not compared.
                var checkerForLastInterno = new { idsucursal = IDsHelper.ReferenceID(factura, x => x.Sucursal), fechaDocCeiling = DateTimeUtil.GetDateCeiling(factura.FechaDocumento), fechaDocFloor = DateTimeUtil.GetDateFloor(factura.FechaDocumento) };
                // Finds an earlier number with a later date: new number 500 on day D against
                // existing 480 dated after D's ceiling raises the first error.
                var info = Context.EmptyFacturaSet
                    .Where(x => x.FechaDocumento > checkerForLastInterno.fechaDocCeiling && x.IDSucursal == checkerForLastInterno.idsucursal && x.IDTipoDocumento == factura.IDTipoDocumento && x.SerieInterna == factura.SerieInterna && x.NumeroInterno < factura.NumeroInterno)
                    .Select(x => new { x.FechaDocumento, x.SerieInterna, x.NumeroInterno })
                    .FirstOrDefault();
                if (info != null)
                    throw new BusinessException(StringUtils.FormatString(ExceptionsMsgs.Facturacion_Manual_Existe_NumeroAnteriorYFechaPosterior, info.SerieInterna, info.NumeroInterno, info.FechaDocumento), ExceptionType.Error);

                // The converse case: existing 520 dated before D's floor, with a higher number
                // than 500, raises the second error.
                info = Context.EmptyFacturaSet
                    .Where(x => x.FechaDocumento < checkerForLastInterno.fechaDocFloor && x.IDSucursal == checkerForLastInterno.idsucursal && x.IDTipoDocumento == factura.IDTipoDocumento && x.SerieInterna == factura.SerieInterna && x.NumeroInterno > factura.NumeroInterno)
                    .Select(x => new { x.FechaDocumento, x.SerieInterna, x.NumeroInterno })
                    .FirstOrDefault();
                if (info != null)
                    throw new BusinessException(StringUtils.FormatString(ExceptionsMsgs.Facturacion_Manual_Existe_NumeroPosteriorYFechaAnterior, info.SerieInterna, info.NumeroInterno, info.FechaDocumento), ExceptionType.Error);
            }

            #endregion
        }

        #region Mayorista

        /// <summary>
        /// Wholesale passes no manual vale, zero local and USD change, and runs no manual-document
        /// checks; the result of CreateFacturaPrivate is discarded.
        /// </summary>
        internal void CreateFacturaMayorista(Factura factura, EntityID<FidelizacionCliente> tarjetaFidelizacionID, bool isAnulacion = false)
        {
            CreateFacturaPrivate(TipoFactura.Mayorista, factura, null, tarjetaFidelizacionID, 0, 0, isAnulacion);
        }

        #endregion
    }
}
