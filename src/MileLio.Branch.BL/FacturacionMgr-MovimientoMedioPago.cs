using System;
using MileLio.Entities;
using MileLio.Commons.Utils;
using System.Linq.Expressions;
using MileLio.Commons;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
namespace MileLio.Branch.BL
{
  public partial class FacturacionMgr : MileLio.Branch.BL.BranchBLManager
  {
    private void CreateMovimientoMedioPago(MileLio.Entities.Factura factura, MileLio.Entities.TipoDocumento tipoDocFactura, MileLio.Entities.TipoMedioPago tipoMedioPagoEfectivo)
    {
      if (!factura.FacturasContraDocumento.IsNullOrEmpty())
        factura.MediosPago.ForEach((System.Action<MileLio.Entities.FacturaMedioPago>) (mp =>
        {
          this.CreateMovimientoCaja(new MileLio.Entities.MovimientoCaja()
          {
            IDTipoMovimientoCaja = tipoDocFactura.IDTipoMovimientoCaja.Value,
            Descripcion = mp.Descripcion,
            IDCaja = this.Pos.IDCajaAcumula.Value,
            IDMoneda = mp.ReferenceID<MileLio.Entities.FacturaMedioPago, Moneda>((Expression<Func<MileLio.Entities.FacturaMedioPago, Moneda>>)(x => x.Moneda)),
            Monto = mp.Monto,
            IDTipoMedioPago = tipoMedioPagoEfectivo.ID,
            IDPlanPagos = mp.TarjetaCreditoIDPlanPagos,
            Documento = (Documento) factura,
            FechaHora = System.DateTime.Now,
            IDTipoDocVale = new long?(),
            FacturaMedioPago = mp
          }, false);
        }));
      else
        factura.MediosPago.ForEach((System.Action<MileLio.Entities.FacturaMedioPago>) (mp =>
        {
          this.CreateMovimientoCaja(new MileLio.Entities.MovimientoCaja()
          {
            IDTipoMovimientoCaja = tipoDocFactura.IDTipoMovimientoCaja.Value,
            Descripcion = mp.Descripcion,
            IDCaja = this.Pos.IDCajaAcumula.Value,
            IDMoneda = mp.ReferenceID<MileLio.Entities.FacturaMedioPago, Moneda>((Expression<Func<MileLio.Entities.FacturaMedioPago, Moneda>>)(x => x.Moneda)),
            IDPlanPagos = mp.TarjetaCreditoIDPlanPagos,
            Monto = mp.Monto,
            Documento = (Documento) factura,
            IDTipoMedioPago = mp.IDTipoMedioPago ?? 0L,
            FechaHora = System.DateTime.Now,
            IDTipoDocVale = mp.TipoMPago != TipoMPago.Vale ? new long?() : mp.Vale == null ? new long?(mp.ValeTemp.IDTipoDocumento) : new long?(mp.Vale.IDTipoDocumento),
            FacturaMedioPago = mp
          }, false);
        }));
    }
  }
}
