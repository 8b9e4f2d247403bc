/*
 * Records cash movements against the POS's accumulating cash box. The overload that takes ids
 * validates them, builds a MovimientoCaja and passes it to the entity overload. The entity
 * overload attaches the currently open apertura, fills in or checks the cash box, sets the
 * exchange rate and applies the entity to the context. The id overload always lets the apertura be
 * replaced, so a movement that must keep its own apertura has to go to the entity overload with
 * the flag set.
 */
using System;
using System.Linq;
using MileLio.Common.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Branch.BL
{
    public partial class FacturacionMgr : BranchBLManager
    {
        public FacturacionMgr(MileLioEntities context, Usuario callerUser, Sucursal sucursal, POS pos)
            : base(context, callerUser, sucursal, pos)
        {
        }

        #region Movimientos caja

        /// <summary>
        /// Crea un movimiento de caja tomando como IDArqueo el arqueo de apertura actual
        /// </summary>
        /// <param name="e">Movimiento de caja a crear</param>
        /// <param name="useIDAperturaFromMovimeinto">Indica si se debe utilizar el IDArqueoApertura que indica el movimiento de caja. Si es false lo pisa obteniendo el ArqueoApertura actual</param>
        internal void CreateMovimientoCaja(MovimientoCaja e, bool useIDAperturaFromMovimeinto = false)
        {
            // When the flag is false, any IDArqueoApertura already on the movement is replaced. If
            // no apertura is open, the movement is refused because the cash box is closed.
            if (!useIDAperturaFromMovimeinto)
            {
                var idAperturaActual = this.GetAperturaCajaActual();
                if (idAperturaActual == null)
                    throw new BusinessException(Messages.MovimientoCaja_CajaCerrada);
                e.IDArqueoApertura = idAperturaActual.Item1.ID;
            }
            else
            {
                if (e.ArqueoApertura != null && e.ArqueoApertura.TipoArqueo != TipoArqueo.Apertura)
                    throw new ErrorDeProgramacionException("El arqueo de apertura para los movimientos de caja debe ser de Tipo APERTURA");
            }

            // A Caja reference id of 0 means none was set, so the POS accumulating cash box is
            // used. Any cash box other than that one is rejected.
            if (e.ReferenceID<MovimientoCaja, Caja>(x => x.Caja) == 0)
                e.IDCaja = this.Pos.IDCajaAcumula.Value;
            else if (e.ReferenceID<MovimientoCaja, Caja>(x => x.Caja) != this.Pos.IDCajaAcumula.Value)
                throw new ErrorDeProgramacionException("Revisar si esto esta bien");

            long sucursalVenta = 0;
            // The branch is needed to look up the exchange rate. When the Caja navigation is not
            // loaded, the branch is read from the database by IDCaja.
            if (e.Caja == null)
                sucursalVenta = this.Context.EmptyCajaSet.Where(x => x.IDCaja == e.IDCaja).Select(x => x.IDSucursal).First();
            else
                sucursalVenta = e.Caja.IDSucursal;

            var monedaID = e.ReferenceID<MovimientoCaja, Moneda>(x => x.Moneda);
            // Amounts in the company's local currency get a rate of 1. Any other currency takes
            // the branch's buy (Compra) rate for the movement's FechaHora.
            if (monedaID == this.Empresa.IDMonedaLocal)
                e.Cotizacion = 1;
            else
                e.Cotizacion = new FacturacionCommonMgr(this.Context, this.CallerUser, this.Empresa, this.Sucursal).GetCotizacionMoneda(new EntityID<Sucursal>(sucursalVenta), new EntityID<Moneda>(monedaID), e.FechaHora).Compra;

            // No save call is made here, so persisting is left to whoever saves the context.
            Context.ApplyChanges(e);
        }

        internal MovimientoCaja CreateMovimientoCaja(EntityID<TipoMovimientoCaja> tipoMovCajaID, EntityID<TipoMedioPago> tipoMedioPagoID, EntityID<Moneda> monedaID,
           EntityID<PlanPagos> planPagosID, decimal montoMonedaOrigen, string descripcion, string nroComprobante, bool manual,
           DateTime? fecha = null, EntityID<TipoDocumento> tipoDocVale = null, Guid? batchID = null)
        {
            if (tipoMovCajaID == null)
                throw new ArgumentNullException("tipoMovCajaID");
            if (tipoMedioPagoID == null)
                throw new ArgumentNullException("tipoMedioPagoID");
            if (monedaID == null)
                throw new ArgumentNullException("monedaID");

            if (this.Pos.IDCajaAcumula == null)
                throw new BusinessException(ExceptionsMsgs.CreateMovimientoCaja_CajaPOSNull);

            var movCaja = new MovimientoCaja
            {
                IDTipoMedioPago = tipoMedioPagoID.ID,
                IDTipoMovimientoCaja = tipoMovCajaID.ID,
                Manual = manual,
                FechaHora = fecha ?? DateTime.Now,
                IDMoneda = monedaID.ID,
                Descripcion = descripcion,
                Monto = montoMonedaOrigen,
                IDCaja = this.Pos.IDCajaAcumula.Value,
                IDPlanPagos = planPagosID == null ? null : (long?)planPagosID.ID,
                IDTipoDocVale = tipoDocVale == null ? null : (long?)tipoDocVale.ID,
                NroComprobante = nroComprobante
            };

            // Movements created with the same batch id carry the same string, which is how
            // CompensarMoneda ties its two halves together.
            if (batchID.HasValue)
                movCaja.BatchID = batchID.Value.ToString();

            this.CreateMovimientoCaja(movCaja);
            return movCaja;
        }

       
        #endregion

    }
}
