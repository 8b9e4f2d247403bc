/*
 * Validates and saves a cash count for the cash box tied to the current POS, then records the side
 * effects that follow from it. Order matters: validation, dropping rows where both amounts are
 * zero, creating difference movements, applying the header, applying each counted value, and
 * finally work done only on closing. That closing work is the sales total, the list of suspended
 * transactions and the remittance movements. All steps share the base manager's Context, Pos,
 * Empresa and Sucursal, and the header entity is created before the loop so that opening movements
 * can point at it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

using MileLio.Common.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Helpers;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;
using System.Data.Objects;
using System.Linq.Expressions;


namespace MileLio.Branch.BL
{
    public partial class FacturacionMgr : BranchBLManager
    {
        /// <summary>
        /// Salva un Arqueo de Caja (PreApertura, Apertura, Cierre o PreCierre) y genera un Movimiento caja por Diferencia si 
        /// el monto real y teorico difieren entre los valores de arqueo 
        /// </summary>
        /// <param name="arqueo">Arqueo de Caja con los valores DTO - no se ninguna propiedad de se pOS de tipo EF</param>
        [Transactional, Bloqueante]
        internal ArqueoCaja SaveArqueoCaja(ArqueoCajaDTO arqueo, bool deleteFacturasSuspendidas)
        {
            #region Valido el Arqueo y varios

                // Negative amounts are rejected for every type of count, PreApertura included,
                // before any other check runs.
                if (arqueo.Valores.Any(x => x.MontoTeorico < 0 || x.MontoReal < 0))
                    throw new BusinessException(ExceptionsMsgs.ArqueoCaja_ValoresNegativos);

                // Except for PreApertura, rows that are not payment methods must match within a
                // tolerance of 0.1. A gap of 0.05 passes, and so does exactly 0.1, but 0.2 is
                // rejected.
                if (arqueo.TipoArqueo != TipoArqueo.PreApertura && arqueo.Valores.Any(x => x.TipoValorArqueo != TipoValorArqueo.MedioPago && Math.Abs(x.MontoReal - x.MontoTeorico) > 0.1M))
                    throw new ErrorDeProgramacionException("No se puede guardar un arqueo con diferencias en los comprobantes");

                // Only a POS that accumulates into a cash box can be counted.
                if (Pos.CajaAcumula == null)
                    throw new ErrorDeProgramacionException("No se puede realizar un arqueo de caja desde un POS que no utiliza CAJA");

                // This id is also used as the cash box of every difference movement created below.
                long idCaja = arqueo.Caja.IDCaja;
                if (idCaja != Pos.IDCajaAcumula)
                    throw new ErrorDeProgramacionException("No se puede realizar el arqueo de Caja desde un POS externo a la CAJA");
                
                // Only dates before today are rejected. Today and future dates are accepted.
                if (arqueo.Fecha < DateTime.Today)
                    throw new BusinessException(Messages.ArqueoCaja_AnteriorAHoy);

                // Opening requires a closed box and closing requires an open one. PreApertura and
                // PreCierre are not checked against this state.
                var cajaAbierta = IsCajaDelPOSAbierta();

                if (cajaAbierta && arqueo.TipoArqueo == TipoArqueo.Apertura)
                    throw new BusinessException(Messages.ArqueoCaja_CajaAlreadyAbierta);

                if (!cajaAbierta && arqueo.TipoArqueo == TipoArqueo.Cierre)
                    throw new BusinessException(Messages.ArqueoCaja_CajaAlreadyCerrada);

            #endregion

                /// Elimino los montos de valores en 0 y 0
                arqueo.Valores.Where(x => x.MontoReal == 0 && x.MontoTeorico == 0).ToList().ForEach(x => arqueo.Valores.Remove(x));
                // Payment-method rows need TipoMedioPago, because later code dereferences it
                // (TipoMPago, ID). Rows of other kinds may leave it null.
                if (arqueo.Valores.Where(x=> x.TipoValorArqueo == TipoValorArqueo.MedioPago && x.TipoMedioPago == null).Any())
                    throw new ErrorDeProgramacionException("Error en los medios de pago. Cierre y vuelva a abrir la pantalla");

                /// Obtengo el valor de efectivo en moneda local
                var monedaLocalEfectivo = arqueo.Valores.Where(x => x.TipoValorArqueo == TipoValorArqueo.MedioPago &&
                                                                    x.TipoMedioPago.TipoMPago == TipoMPago.Efectivo &&
                                                                    x.Moneda.ID == Empresa.IDMonedaLocal).FirstOrDefault();

                // Sum of all discrepancies, each converted to the company currency. A surplus
                // counts as positive and a shortage as negative.
                decimal montoDif = 0;

                // First throws if no internal movement type with code "DIF_CAJA" exists, which
                // aborts the whole save.
                TipoMovimientoCaja tipoMovmimientoCajaDif = Context.EmptyTipoMovimientoCajaSet.First(x=> x.InternoSistema && x.Codigo == "DIF_CAJA");

                // Built before the loop so that opening difference movements can reference it
                // through ArqueoApertura before it is applied.
                ArqueoCaja arqueoCaja = new ArqueoCaja
                                            {
                                                Comentarios = arqueo.Comentarios,
                                                Fecha = arqueo.Fecha,
                                                IDAperturaCaja = arqueo.AperturaCaja.IdOrNull(),
                                                IDCaja = arqueo.Caja.ID,
                                                IDUsuarioResponsable = arqueo.UsuarioResponsable.ID,
                                                TipoArqueo = arqueo.TipoArqueo,
                                                EstadoAuditoria = arqueo.EstadoAuditoria
                                            };

                // Converts amounts from each row's currency into Empresa.Moneda.
                var productoMgr = new ProductoCommonMgr(Context, CallerUser, Empresa,Sucursal);

                /// Valores Diferencia de Caja
                foreach (var valor in arqueo.Valores)
                {

                    // Only rows with a discrepancy contribute. For example, real 95 and
                    // theoretical 100 in the company currency add -5 to montoDif.
                    if (valor.MontoTeorico != valor.MontoReal)
                    {
                        // Every row with a gap is included, not only payment methods. Other rows
                        // can contribute up to 0.1 each, except on PreApertura, where they are not
                        // limited.
                        montoDif += productoMgr.ConvertPrecio(valor.MontoReal - valor.MontoTeorico,
                                                              new EntityID<Moneda>(valor.Moneda.ID),
                                                              IDsHelper.GetEntityID<Moneda>(Empresa.Moneda));

                        /// Genero el movimiento de caja por la diferencia (solo de los medios de pago)
                        if (valor.TipoMedioPago != null && (arqueo.TipoArqueo == TipoArqueo.Apertura ||
                            arqueo.TipoArqueo == TipoArqueo.Cierre))
                        {
                            // Monto stays in the row's own currency, unlike montoDif. Movements
                            // are created only for payment-method rows on Apertura or Cierre.
                            MovimientoCaja mc = new MovimientoCaja
                                {
                                    IDCaja = idCaja,
                                    Descripcion = valor.Nombre,
                                    FechaHora = arqueo.Fecha,
                                    IDMoneda = valor.Moneda.ID,
                                    IDTipoMedioPago = valor.TipoMedioPago.ID,
                                    IDTipoMovimientoCaja = tipoMovmimientoCajaDif.ID,
                                    IDPlanPagos = valor.GetIdPlanPagos(),
                                    Monto = valor.MontoReal - valor.MontoTeorico,
                                    ArqueoApertura = arqueo.TipoArqueo == TipoArqueo.Apertura ? arqueoCaja : null,
                                    IDTipoDocVale = valor.IDTipoDocVale
                                };
                            // The second argument is true only for openings.
                            CreateMovimientoCaja(mc, arqueo.TipoArqueo == TipoArqueo.Apertura /*isApertura*/);
                        }
                    }
                }

                /// Monto de Diferencia ML
                arqueo.MontoDiferencia = montoDif;

                /// Datos generales del Arqueo
                arqueoCaja.MontoDiferencia = arqueo.MontoDiferencia;
                // The difference is also written back to the DTO so the caller can read it. The
                // header is applied before its child values.
                Context.ApplyChanges<ArqueoCaja>(arqueoCaja);

                // Takes the same constructor arguments as the earlier converter.
                var productoMgrCotizar = new ProductoCommonMgr(Context, CallerUser, Empresa, Sucursal);

                /// Valores del arqueo
                foreach (var valor in arqueo.Valores)
                {

                    // Each remaining row is stored with its amounts both in its own currency and
                    // converted to the company currency.
                    var valorArqueo = new ArqueoValorCaja
                    {
                        IDMoneda = valor.Moneda.ID,
                        IDTipoMedioPago = valor.TipoMedioPago.IdOrNull(),
                        MontoReal = valor.MontoReal,
                        MontoRealML = productoMgrCotizar.ConvertPrecio(valor.MontoReal, valor.Moneda.GetEntityID(), Empresa.Moneda.GetEntityID()),
                        MontoTeorico = valor.MontoTeorico,
                        MontoTeoricoML = productoMgrCotizar.ConvertPrecio(valor.MontoTeorico, valor.Moneda.GetEntityID(), Empresa.Moneda.GetEntityID()),
                        TipoValorArqueo = valor.TipoValorArqueo,
                        Nombre = valor.Nombre,
                        IDTipoDocVale = valor.IDTipoDocVale
                    };

                    // An explicit IDPlanPagos takes precedence over the PlanPagos navigation.
                    if (valor.IDPlanPagos != null)
                        valorArqueo.IDPlanPagos = valor.IDPlanPagos;
                    else
                        valorArqueo.IDPlanPagos = valor.PlanPagos.IdOrNull();

                    // Zero means no manual movement type, so the property keeps its default.
                    if (valor.IDTipoMovCajaManual != 0)
                        valorArqueo.IDTipoMovCajaManual = valor.IDTipoMovCajaManual;

                    // The value is added to the header's collection and then applied on its own.
                    arqueoCaja.Valores.Add(valorArqueo);

                    Context.ApplyChanges<ArqueoValorCaja>(valorArqueo);
                }

                /// Total de Ventas ML solo si el arqueo es un cierre. Realizo un Group de las Facturas vendidas por el POS y por
                /// el Signo pues puedo tener NC.
                if (arqueo.TipoArqueo == TipoArqueo.Cierre)
                {
                    // For a closing, arqueo.AperturaCaja must not be null. Invoices linked to that
                    // opening are grouped by currency and by the sign of their document's cash
                    // movement type, so credit notes can be subtracted.
                    var totalVentas = Context.EmptyFacturaSet.Where(f => f.IDArqueoApertura == arqueo.AperturaCaja.ID)
                        .GroupBy(f => new { Moneda = f.Moneda, Signo = (Signo)f.TipoDocumento.TipoMovimientoCaja.tSigno })
                        .Select(vtas => new
                        {
                            Moneda = vtas.Key.Moneda,
                            Signo = vtas.Key.Signo,
                            Total = vtas.Sum(x=>x.TotalFinalIVAIncl)
                        });

                    // Starts from zero so that only the groups below add to the total.
                    arqueoCaja.TotalVentasML = 0;

                    var productoMgr2 = new ProductoCommonMgr(Context, CallerUser, Empresa, Sucursal);
                    // Example: sales of 1000 and credit notes of 200 in one currency give 1000 -
                    // 200 = 800 before conversion. Each group is converted with the branch passed
                    // in.
                    foreach (var totalVenta in totalVentas)
                        arqueoCaja.TotalVentasML = arqueoCaja.TotalVentasML +
                                                    productoMgr2.ConvertPrecio(
                                                                    totalVenta.Total *
                                                                    (totalVenta.Signo == Signo.Resta ? -1 : 1),
                                                                    totalVenta.Moneda.GetEntityID(),
                                                                    Empresa.Moneda.GetEntityID(), false, Sucursal.GetEntityID());
                }

                /// Agrego a los comentarios las facturas suspendidas de la caja
                if (deleteFacturasSuspendidas == true)
                {
                    // Suspended invoices of this company and branch whose POS feeds the same cash
                    // box, not only this POS.
                    var trs = Context.EmptyFacturaSet.FilterEmpresaAndBorrados(Empresa)
                        .Where(x => x.Suspendida
                                    && x.IDSucursal == Sucursal.ID
                                    && x.POS.IDCajaAcumula == Pos.IDCajaAcumula)
                                    .ToList();

                    // Builds a comma-separated list of names.
                    var trsFacturarStr = "";
                    trs.ForEach(tr =>
                                    {
                                        // The separator is added only once the text is non-blank,
                                        // so names A, B and C give "A, B, C".
                                        trsFacturarStr += String.Format("{0}{1}", trsFacturarStr.IsNullOrWhiteSpace() ? String.Empty : ", ", tr.Nombre);
                                    });
                    // The line is appended to the comments only when at least one name produced
                    // text.
                    if (!trsFacturarStr.IsNullOrWhiteSpace())
                        arqueoCaja.Comentarios += Environment.NewLine + "Transacciones Confirmadas no Facturadas: " + trsFacturarStr;
                }

                /// Remesa por cierre de caja
                if (arqueo.TipoArqueo == TipoArqueo.Cierre)
                {
                    /// Para el cierre, si el parametro TransfSaldoCierreCaja no es "Transf. a nueva caja",
                    /// realizo los mov de caja de remesa correspondientes
                    var param = new ConfiguracionCommonMgr(Context, CallerUser, Empresa, Sucursal).GetValorParametro(Sucursal, ParametrosCodes.TRANSF_SALDO_CIERRE_CAJA, true);
                    // A missing parameter skips remittance. Otherwise remittance runs for any
                    // value except the one that transfers the balance to a new box.
                    if (param != null && param.GetLOV().Codigo != ParametrosValues.TRANSF_SALDO_CIERRE_CAJA_Transfiere)
                        {
                            /// Obtengo los valores para hacer remesa segun parametros
                            var valores = GetValoresParaRemesa(arqueo);
                            // Remittance movements take the count's date.
                            CreateMovimientosCajaRemesa(valores, Messages.CierreCaja_MovimientosRemesaDesc, arqueoCaja.Fecha);
                        }
                }
            // Returns the header entity built and applied above.
            return arqueoCaja;
        }
    }
}
