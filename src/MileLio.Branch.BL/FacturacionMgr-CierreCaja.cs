/*
 * Builds the cash movements used when closing a cash box: currency compensations and remittances.
 * GetValoresParaRemesa works out from an arqueo the list of amounts to remit, and
 * CreateMovimientosCajaRemesa turns such a list into REMESA movements. Both movement builders go
 * through CreateMovimientoCaja, so they need a POS accumulating cash box and an open apertura.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Utils;
using MileLio.Common.BL;
using MileLio.Commons;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Entities;

namespace MileLio.Branch.BL
{
    /// <summary>
    /// Clase FacturacionMgr. Cierre de caja
    /// </summary>
    public partial class FacturacionMgr : BranchBLManager
    {
        #region Métodos Internos

        internal List<MovimientoCaja> CompensarMoneda(
            EntityID<TipoMedioPago> tipoMedioPago,
            EntityID<Moneda> monedaOrigen,
            EntityID<Moneda> monedaDestino,
            EntityID<PlanPagos> planPagos,
            decimal montoMonedaOrigen,
            string descripcion,
            string nroComprobante)
        {
            if (tipoMedioPago == null)
                throw new ArgumentNullException("tipoMedioPago");
            if (monedaOrigen == null)
                throw new ArgumentNullException("monedaOrigen");
            if (monedaDestino == null)
                throw new ArgumentNullException("monedaDestino");

            // First throws when no internal COMP_MONEDA movement type exists.
            var tipoMovCaja = this.Context.EmptyTipoMovimientoCajaSet.Where(x => x.InternoSistema && x.Codigo == "COMP_MONEDA").First();

            // The amount is converted from the origin currency to the destination currency before
            // either movement is created.
            var montoMonedaDestino = new ProductoCommonMgr(this.Context, this.CallerUser, this.Empresa, this.Sucursal).ConvertPrecio(montoMonedaOrigen, monedaOrigen, monedaDestino, false);

            Guid batchID = Guid.NewGuid();

            // Both movements share one batch id and are manual. For example, 100 in the origin
            // currency becomes -100 in the origin currency and the converted amount, positive, in
            // the destination currency.
            var movCajaNegativo = this.CreateMovimientoCaja(tipoMovCaja.GetEntityID(), tipoMedioPago, monedaOrigen, planPagos, -montoMonedaOrigen, descripcion, nroComprobante, true, batchID: batchID);
            var movCajaPositivo = this.CreateMovimientoCaja(tipoMovCaja.GetEntityID(), tipoMedioPago, monedaDestino, planPagos, montoMonedaDestino, descripcion, nroComprobante, true, batchID: batchID);

            return new List<MovimientoCaja> { movCajaNegativo, movCajaPositivo };
        }

        #endregion

        #region Métodos Internos paraModificaciones de Arqueo Cierre de Caja

        /// <summary>
        /// Devuelve los distintos valores que existen en el cierre de caja
        /// </summary>
        internal List<ArqueoValorCajaDTO> GetValoresParaRemesa(ArqueoCajaDTO arqueo = null)
        {
            // Without an arqueo, a new Remesa arqueo is created. With one, a clone is worked on so
            // the caller's object is not changed; what was counted becomes the theoretical amount,
            // and the real amount restarts at 0.
            if (arqueo == null)
                arqueo = this.CreateNewArqueoCaja(Commons.Utils.TipoArqueo.Remesa);
            else
            {
                arqueo = arqueo.Clone();
                arqueo.Valores.ToList().ForEach(x =>
                    {
                        x.MontoTeorico = x.MontoReal;
                        x.MontoReal = 0;
                    });
            }

            // Values that are not a means of payment have their id reset and take their
            // theoretical amount from the cash box's vale balances. Only ValeFaltante and
            // ValeSobrante are accepted, and any other type throws.
            arqueo.Valores.Where(x => x.TipoValorArqueo != Commons.Utils.TipoValorArqueo.MedioPago).ToList().ForEach(x =>
                {
                    //Le hago un NEW para que no tenga nada de la instacia del ArqueoValorCajaDTO que viene de la BD
                    x.ID = new EntityID<ArqueoValorCaja>(0L, 0L);
                    switch (x.TipoValorArqueo)
                    {
                        case Commons.Utils.TipoValorArqueo.ValeFaltante:
                            x.MontoTeorico = arqueo.Caja.ValeFaltante;
                            break;
                        case Commons.Utils.TipoValorArqueo.ValeSobrante:
                            x.MontoTeorico = arqueo.Caja.ValeSobrante;
                            break;
                        default:
                            throw new ArgumentException(string.Format(Messages.Argument_EnumValue, x.TipoValorArqueo));
                    }
                });

            // Iterates over a copy so values can be removed from arqueo.Valores inside the loop.
            foreach (ArqueoValorCajaDTO valor in arqueo.Valores.ToList())
            {
                TipoMedioPagoEmpresa tipoMedioPagoEmpresa = null;
                if (valor.TipoMedioPago != null)
                    tipoMedioPagoEmpresa = valor.TipoMedioPago.TiposMediosPagoEmpresa.Where(x => x.IDEmpresa == this.Empresa.ID).FirstOrDefault();

                // When the company's setting for this means of payment is not among the loaded
                // ones, it is queried from the database.
                if (tipoMedioPagoEmpresa == null && valor.TipoMedioPago != null)
                    tipoMedioPagoEmpresa = this.Context.EmptyTipoMedioPagoSet.Where(x => x.IDTipoMedioPago == valor.TipoMedioPago.ID)
                        .Select(x => x.TiposMediosPagoEmpresa.Where(e => e.IDEmpresa == this.Empresa.ID).FirstOrDefault())
                        .FirstOrDefault();

                // Values without a means of payment, or without a setting for this company, are
                // kept. Only values whose setting turns off automatic remittance are dropped.
                if (tipoMedioPagoEmpresa != null)
                {
                    if (!tipoMedioPagoEmpresa.RemesaAutomatica)
                        arqueo.Valores.Remove(valor);
                }
            }

            //Verifica si hay que dejar algo de saldo en caja al momento de realizar el cierre
            var parametroTransfSaldoCierreCaja = new ConfiguracionCommonMgr(this.Context, this.CallerUser, this.Empresa, this.Sucursal).GetValorParametro(this.Sucursal, ParametrosCodes.TRANSF_SALDO_CIERRE_CAJA, true);
            var valorDejaSaldo = parametroTransfSaldoCierreCaja.GetLOV().Codigo;

            if (valorDejaSaldo == ParametrosValues.TRANSF_SALDO_CIERRE_CAJA_Transfiere) //Si me dice transfiere es todo efectivo
                valorDejaSaldo = ParametrosValues.TRANSF_SALDO_CIERRE_CAJA_Todo_Efectivo;

            if (valorDejaSaldo == ParametrosValues.TRANSF_SALDO_CIERRE_CAJA_Solo_Fondo_Fijo)
            {
                //Tengo que dejar el fondo fijo, entonces lo descuento teóricamente para que en este cierre no me lo resuelva
                foreach (var fondoFijo in arqueo.Caja.FondosFijos)
                {
                    // For example, a cash theoretical amount of 500 with a fixed fund of 200
                    // leaves 300 to remit; at 150 it drops to 0 and is removed below. Only the
                    // first cash value in the fund's currency is reduced.
                    if (fondoFijo.Monto > 0)
                    {
                        var valorFF = arqueo.Valores.Where(x => x.Moneda.ID == fondoFijo.IDMoneda && x.TipoMedioPago != null && x.TipoMedioPago.TipoMPago == TipoMPago.Efectivo).FirstOrDefault();
                        if (valorFF != null)
                        {
                            valorFF.MontoTeorico -= fondoFijo.Monto;

                            if (valorFF.MontoTeorico < 0)
                                valorFF.MontoTeorico = 0;
                        }
                    }
                }
            }
            else if (valorDejaSaldo == ParametrosValues.TRANSF_SALDO_CIERRE_CAJA_Todo_Efectivo)
            {
                // Setting cash values to 0 means each of them is removed in the next step.
                arqueo.Valores.Where(x => x.TipoMedioPago != null && x.TipoMedioPago.TipoMPago == TipoMPago.Efectivo).ToList().ForEach(x => x.MontoTeorico = 0);
            }

            //Saco los que tengan monto Teórico Negativo o 0
            arqueo.Valores.Where(x => x.MontoTeorico <= 0).ToList().ForEach(x => arqueo.Valores.Remove(x));

            //Ahora seteo el Monto Real en el teórico, el usuario se lo descontará si es necesario
            arqueo.Valores.ToList().ForEach(x => x.MontoReal = x.MontoTeorico);

            return arqueo.Valores.ToList();
        }

        /// <summary>
        /// Asentar los mov caja del cierre de caja
        /// </summary>
        internal void CreateMovimientosCajaRemesa(List<ArqueoValorCajaDTO> valores, string descripcion, DateTime? fecha = null)
        {
            // Unlike the COMP_MONEDA lookup, this one does not filter on InternoSistema. A missing
            // type is reported as a business exception of the database kind.
            var tipoMovCaja = this.Context.EmptyTipoMovimientoCajaSet.Where(x => x.Codigo == "REMESA").FirstOrDefault();

            if (tipoMovCaja == null)
                throw new BusinessException(StringUtils.FormatString(ExceptionsMsgs.TipoMovimientoCaja_NotFound, "REMESA"), ExceptionType.DBException);

            foreach (var valor in valores)
            {
                // Values are filtered on MontoTeorico, but the movement amount is MontoReal, so a
                // real amount the user lowered is what gets recorded.
                if (valor.MontoTeorico > 0)
                {
                    var idDoc = valor.IDTipoDocVale.HasValue ? new EntityID<TipoDocumento>(valor.IDTipoDocVale.Value) : null;

                    long? idPlanPago = valor.GetIdPlanPagos();
                    EntityID<PlanPagos> idPlanPagos = idPlanPago.HasValue ? new EntityID<PlanPagos>(idPlanPago.Value) : null;

                    // The description joins the value's name and the given text with " | ". The
                    // movement is manual and carries the vale document type when one is set.
                    this.CreateMovimientoCaja(tipoMovCaja.GetEntityID(), valor.TipoMedioPago.GetEntityID(), valor.Moneda.GetEntityID(), idPlanPagos, valor.MontoReal, valor.Nombre.TrimOrEmpty() + " | " + descripcion.TrimOrEmpty(), null, true, fecha, idDoc);
                }
            }
        }
        #endregion
    }
}
