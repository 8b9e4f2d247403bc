/*
 * Records one cash movement per payment means of an invoice, each posted to the point of sale's
 * accumulating cash box under the movement type of the invoice's document type. When the invoice
 * has counter-documents, every movement is booked as the supplied cash payment type; otherwise
 * each keeps its own payment type.
 */
using System;
using MileLio.Entities;
using MileLio.Commons.Utils;
using MileLio.Commons;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
namespace MileLio.Branch.BL
{
  public partial class FacturacionMgr : BranchBLManager
  {
    /// <summary>
    /// Both tipoDocFactura.IDTipoMovimientoCaja and Pos.IDCajaAcumula must hold values, since
    /// .Value throws InvalidOperationException on null.
    /// </summary>
    private void CreateMovimientoMedioPago(Factura factura, TipoDocumento tipoDocFactura, TipoMedioPago tipoMedioPagoEfectivo)
    {
      if (!factura.FacturasContraDocumento.IsNullOrEmpty())
        factura.MediosPago.ForEach(mp =>
        {
          this.CreateMovimientoCaja(new MovimientoCaja()
          {
            IDTipoMovimientoCaja = tipoDocFactura.IDTipoMovimientoCaja.Value,
            Descripcion = mp.Descripcion,
            IDCaja = this.Pos.IDCajaAcumula.Value,
            IDMoneda = mp.ReferenceID(x => x.Moneda),
            Monto = mp.Monto,
            IDTipoMedioPago = tipoMedioPagoEfectivo.ID,
            IDPlanPagos = mp.TarjetaCreditoIDPlanPagos,
            Documento = factura,
            FechaHora = DateTime.Now,
            IDTipoDocVale = null,
            FacturaMedioPago = mp
          }, false);
        });
      else
        factura.MediosPago.ForEach(mp =>
        {
          // A missing payment type falls back to 0. For Vale payments, the voucher document type
          // comes from Vale, or from ValeTemp when Vale is null.
          this.CreateMovimientoCaja(new MovimientoCaja()
          {
            IDTipoMovimientoCaja = tipoDocFactura.IDTipoMovimientoCaja.Value,
            Descripcion = mp.Descripcion,
            IDCaja = this.Pos.IDCajaAcumula.Value,
            IDMoneda = mp.ReferenceID(x => x.Moneda),
            IDPlanPagos = mp.TarjetaCreditoIDPlanPagos,
            Monto = mp.Monto,
            Documento = factura,
            IDTipoMedioPago = mp.IDTipoMedioPago ?? 0L,
            FechaHora = DateTime.Now,
            IDTipoDocVale = mp.TipoMPago != TipoMPago.Vale ? null : mp.Vale == null ? mp.ValeTemp.IDTipoDocumento : mp.Vale.IDTipoDocumento,
            FacturaMedioPago = mp
          }, false);
        });
    }
  }
}
