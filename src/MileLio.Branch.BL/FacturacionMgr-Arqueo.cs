/*
 * Cash-box opening and counting for the POS's accumulating box (Pos.IDCajaAcumula).
 * GetAperturaCajaActual decides whether the box is open; IsCajaDelPOSAbierta, CreateNewArqueoCaja
 * and invoicing in the other parts of FacturacionMgr rely on it. Theoretical amounts come from the
 * MovimientoCaja rows tagged with the current opening, each signed by its movement type. Reversals
 * go through CreateMovimientoCaja, while delivery records only apply changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Common.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Branch.BL
{
    public partial class FacturacionMgr : BranchBLManager
    {
        #region Apertura y arqueos de caja

        // Apertura vigente de la caja del POS (la ultima apertura sin cierre posterior); null si la caja esta cerrada
        internal Tuple<EntityID<ArqueoCaja>, DateTime> GetAperturaCajaActual()
        {
            // A POS with no accumulating cash box is treated as closed.
            if (!Pos.IDCajaAcumula.HasValue)
                return null;
            long idCaja = Pos.IDCajaAcumula.Value;
            // The latest opening is taken by date, and ties go to the highest id.
            var apertura = Context.EmptyArqueoCajaSet
                .Where(x => x.IDCaja == idCaja && x.TipoArqueo == TipoArqueo.Apertura)
                .OrderByDescending(x => x.Fecha).ThenByDescending(x => x.IDArqueoCaja)
                .FirstOrDefault();
            // The opening is over if any closing points to it or any closing of the box is dated
            // after it, even one that points to another opening.
            if (apertura == null || Context.EmptyArqueoCajaSet.Any(x => x.IDCaja == idCaja && x.TipoArqueo == TipoArqueo.Cierre
                    && (x.IDAperturaCaja == apertura.IDArqueoCaja || x.Fecha > apertura.Fecha)))
                return null;
            return new Tuple<EntityID<ArqueoCaja>, DateTime>(apertura.GetEntityID(), apertura.Fecha);
        }

        internal bool IsCajaDelPOSAbierta()
        {
            return GetAperturaCajaActual() != null;
        }

        // Apertura: un valor por medio de pago habilitado y moneda, en 0. Cierre y Remesa: los montos teoricos de los
        // movimientos de caja desde la apertura actual, por medio de pago, moneda, plan de pagos y tipo de vale
        internal ArqueoCajaDTO CreateNewArqueoCaja(TipoArqueo tipoArqueo)
        {
            // Every count type, opening included, needs the POS to have a cash box.
            if (!Pos.IDCajaAcumula.HasValue)
                throw new BusinessException(ExceptionsMsgs.CreateMovimientoCaja_CajaPOSNull);
            long idCaja = Pos.IDCajaAcumula.Value;
            var arqueo = new ArqueoCajaDTO
            {
                Caja = Context.EmptyCajaSet.Single(x => x.IDCaja == idCaja),
                Fecha = DateTime.Now,
                TipoArqueo = tipoArqueo,
                UsuarioResponsable = CallerUser
            };
            // Openings need no open box: they list every enabled payment type except loyalty cards
            // for every currency, so 3 types and 2 currencies give 6 lines.
            if (tipoArqueo == TipoArqueo.PreApertura || tipoArqueo == TipoArqueo.Apertura)
            {
                var monedas = Context.EmptyMonedaSet.Select(x => x.IDMoneda).ToList();
                foreach (var tipoMedioPago in GetTiposMedioPagoSucursalHabilitados().Where(x => x.TipoMPago != TipoMPago.TarjetaFidelizacion))
                    foreach (var idMoneda in monedas)
                        arqueo.Valores.Add(NewValorArqueoCaja(tipoMedioPago.IDTipoMedioPago, idMoneda, null, null));
                return arqueo;
            }
            var apertura = GetAperturaCajaActual();
            // Closings and other counts need a current opening.
            if (apertura == null)
                throw new BusinessException(Messages.ArqueoCaja_CajaAlreadyCerrada);
            // Only a closing is linked to the opening it ends.
            if (tipoArqueo == TipoArqueo.Cierre)
                arqueo.AperturaCaja = Context.EmptyArqueoCajaSet.Single(x => x.IDArqueoCaja == apertura.Item1.ID);
            // Each movement type maps to -1 when it subtracts and to +1 otherwise.
            var signos = Context.EmptyTipoMovimientoCajaSet.ToDictionary(x => x.IDTipoMovimientoCaja, x => (Signo)x.tSigno == Signo.Resta ? -1M : 1M);
            // The groups are materialized so the sum below can use the in-memory sign dictionary.
            var grupos = Context.EmptyMovimientoCajaSet
                .Where(x => x.IDCaja == idCaja && x.IDArqueoApertura == apertura.Item1.ID)
                .GroupBy(x => new { x.IDTipoMedioPago, x.IDMoneda, x.IDPlanPagos, x.IDTipoDocVale })
                .ToList();
            foreach (var grupo in grupos)
            {
                var valor = NewValorArqueoCaja(grupo.Key.IDTipoMedioPago, grupo.Key.IDMoneda, grupo.Key.IDPlanPagos, grupo.Key.IDTipoDocVale);
                // Example: a sale of 100 (adds) and a withdrawal of 30 (subtracts) in one group
                // give 70.
                valor.MontoTeorico = grupo.Sum(x => x.Monto * signos[x.IDTipoMovimientoCaja]);
                arqueo.Valores.Add(valor);
            }
            return arqueo;
        }

        /// <summary>
        /// The related entities are fetched with Single, so an unknown id throws. The line name
        /// joins the non-blank names of payment type, currency, plan and voucher type with spaces.
        /// </summary>
        private ArqueoValorCajaDTO NewValorArqueoCaja(long idTipoMedioPago, long idMoneda, long? idPlanPagos, long? idTipoDocVale)
        {
            var valor = new ArqueoValorCajaDTO
            {
                TipoValorArqueo = TipoValorArqueo.MedioPago,
                TipoMedioPago = Context.EmptyTipoMedioPagoSet.Single(x => x.IDTipoMedioPago == idTipoMedioPago),
                Moneda = Context.EmptyMonedaSet.Single(x => x.IDMoneda == idMoneda),
                PlanPagos = idPlanPagos.HasValue ? Context.EmptyPlanPagosSet.Single(x => x.IDPlanPagos == idPlanPagos.Value) : null,
                IDPlanPagos = idPlanPagos,
                IDTipoDocVale = idTipoDocVale
            };
            var nombres = new List<string> { valor.TipoMedioPago.Nombre, valor.Moneda.Nombre };
            if (valor.PlanPagos != null)
                nombres.Add(valor.PlanPagos.Nombre);
            if (idTipoDocVale.HasValue)
                nombres.Add(Context.EmptyTipoDocumentoSet.Where(x => x.IDTipoDocumento == idTipoDocVale.Value).Select(x => x.Nombre).First());
            valor.Nombre = string.Join(" ", nombres.Where(x => !StringUtils.IsNullOrWhiteSpace(x)));
            return valor;
        }

        /// <summary>
        /// The reversal copies the movement with its amount negated and the same type, so its
        /// signed value cancels the original in the count: 50 becomes -50.
        /// </summary>
        internal void ExtornarMovimientoCaja(EntityID<MovimientoCaja> idMovimientoCaja)
        {
            if (idMovimientoCaja == null)
                throw new ArgumentNullException("idMovimientoCaja");
            var mov = Context.EmptyMovimientoCajaSet.FirstOrDefault(x => x.IDMovimientoCaja == idMovimientoCaja.ID);
            if (mov == null)
                throw new EntityNotFoundException(typeof(MovimientoCaja), idMovimientoCaja.ID);
            CreateMovimientoCaja(new MovimientoCaja
            {
                IDTipoMovimientoCaja = mov.IDTipoMovimientoCaja,
                IDCaja = mov.IDCaja,
                IDMoneda = mov.IDMoneda,
                IDTipoMedioPago = mov.IDTipoMedioPago,
                IDPlanPagos = mov.IDPlanPagos,
                IDTipoDocVale = mov.IDTipoDocVale,
                IDDocumento = mov.IDDocumento,
                Monto = -mov.Monto,
                Descripcion = "(Extorno) " + mov.Descripcion,
                NroComprobante = mov.NroComprobante,
                Manual = mov.Manual,
                FechaHora = DateTime.Now
            });
        }

        // Registra la entrega (fecha y comentarios) de los cierres de caja indicados
        internal void SaveEntregasCajas(List<EntityID<ArqueoCaja>> cierres, DateTime fecha, string comentarios)
        {
            // Every id must be a closing of a cash box in this branch; duplicate ids are allowed
            // because the count is compared against the distinct ids, and the first missing id is
            // reported.
            var ids = cierres.Select(x => x.ID).ToList();
            var arqueos = Context.EmptyArqueoCajaSet.Where(x => ids.Contains(x.IDArqueoCaja) && x.Caja.IDSucursal == Sucursal.ID && x.TipoArqueo == TipoArqueo.Cierre).ToList();
            if (arqueos.Count != ids.Distinct().Count())
                throw new EntityNotFoundException(typeof(ArqueoCaja), ids.First(x => arqueos.All(a => a.IDArqueoCaja != x)));
            foreach (var cierre in arqueos)
            {
                cierre.StartTracking();
                cierre.FechaEntrega = fecha;
                cierre.ComentariosEntrega = comentarios;
                Context.ApplyChanges(cierre);
            }
        }

        internal bool HayArqueosConDiferenciasNoAuditados()
        {
            // True when any closing or count of this branch with a nonzero difference is in the
            // ENVIADO_A_AUDITAR state.
            return Context.EmptyArqueoCajaSet.Any(x => x.Caja.IDSucursal == Sucursal.ID && x.MontoDiferencia != 0
                                                       && x.EstadoAuditoria == EstadoAuditoria.ENVIADO_A_AUDITAR);
        }

        #endregion
    }
}
