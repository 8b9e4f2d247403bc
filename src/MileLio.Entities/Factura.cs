/*
 * Invoice document that extends Documento. It adds links to a point of sale, cashier, seller,
 * loyalty account, price list, shipping, vouchers and a cancelling invoice. It also carries
 * free-text customer fields, pricing totals, and lists of lines, payment methods, payment terms,
 * promotions and remitos.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;

namespace MileLio.Entities
{
    public class Factura : Documento, IFactura
    {
        public long? IDArqueoApertura { get; set; }
        public long IDPOS { get; set; }
        public POS POS { get; set; }
        public long? IDCajero { get; set; }
        public Usuario Cajero { get; set; }
        public long? IDVendedor { get; set; }
        public Usuario Vendedor { get; set; }
        public long? IDFidelizacionCliente { get; set; }
        public FidelizacionCliente FidelizacionCliente { get; set; }
        public long? IDListaPrecio { get; set; }
        public ListaPrecio ListaPrecio { get; set; }
        public long? IDPedido { get; set; }
        public long? IDEnvioVenta { get; set; }
        public EnvioVenta EnvioVenta { get; set; }
        public long? IDValeVendido { get; set; }
        public Vale ValeVendido { get; set; }
        public long? IDValeAutoGenerado { get; set; }
        public Vale ValeAutoGenerado { get; set; }
        /// <summary>
        /// Points to another invoice. FacturasContraDocumento below is the inverse side, holding
        /// the invoices whose FacturaAnulacion is this one.
        /// </summary>
        public long? IDFacturaAnulacion { get; set; }
        public Factura FacturaAnulacion { get; set; }
        public string SerieFacturaAnulacion { get; set; }
        public long NumeroFacturaAnulacion { get; set; }
        public TipoFactura TipoFactura { get; set; }
        public string Nombre { get; set; }
        public string EmpresaCliente { get; set; }
        public string NumRegImpositivo { get; set; }
        public string Direccion { get; set; }
        public string Mensaje { get; set; }
        public string Observaciones { get; set; }
        public string SerieYNroPreimpreso { get; set; }
        public string Dato4 { get; set; }
        public string Dato5 { get; set; }
        public DateTime? FechaVencimiento { get; set; }
        public DateTime? FechaImpresion { get; set; }
        public bool Suspendida { get; set; }
        public bool Extornada { get; set; }
        public bool IngresoManual { get; set; }
        public decimal ValorCotizacion { get; set; }
        public decimal Descuento { get; set; }
        public decimal Recargo { get; set; }
        public decimal Redondeo { get; set; }
        public decimal TotalArticulos { get; set; }
        public decimal TotalImpuestos { get; set; }
        public decimal TotalDescuentos { get; set; }
        public decimal TotalDescuentosSinIVA { get; set; }
        public decimal TotalFinalIVAIncl { get; set; }
        public decimal DescuentoPromoReglas { get; set; }
        public decimal DescuentoTotalPorcentaje { get; set; }
        public decimal DescuentoTotalPromoFinancierasIVAInc { get; set; }
        public decimal DescuentoTotalPromoReglasIVAInc { get; set; }
        public decimal DescuentoTotalPromoReglasSinIVA { get; set; }
        public decimal DescuentoTotalUsuarioSinIVA { get; set; }
        public List<FacturaLinea> Lineas { get; set; } = new List<FacturaLinea>();
        public List<FacturaMedioPago> MediosPago { get; set; } = new List<FacturaMedioPago>();
        public List<FacturaTerminoPago> TerminosPago { get; set; } = new List<FacturaTerminoPago>();
        public List<PromocionAplicada> PromocionesAplicadas { get; set; } = new List<PromocionAplicada>();
        public List<Remito> Remitos { get; set; } = new List<Remito>();
        /// <summary>
        /// The items are Factura, which is a Documento, so CloneGraph builds a new list but keeps
        /// the same invoice instances instead of cloning them.
        /// </summary>
        [InverseProperty("FacturaAnulacion")]
        public List<Factura> FacturasContraDocumento { get; set; } = new List<Factura>();
        /// <summary>
        /// NotMapped keeps this list out of persistence. CloneGraph gives the copy a new list that
        /// holds the same Autorizacion objects.
        /// </summary>
        [NotMapped]
        public List<Autorizacion> AutorizacionesPendientes { get; set; } = new List<Autorizacion>();
        /// <summary>
        /// Null when Cliente is null or is not a ClienteRetail.
        /// </summary>
        public ClienteRetail ClienteRetail => Cliente as ClienteRetail;
        /// <summary>
        /// Filters Lineas again on each enumeration and skips only lines whose Cantidad is exactly
        /// 0, so negative quantities are kept. For example, quantities 2, 0 and -1 yield the first
        /// and third lines.
        /// </summary>
        public IEnumerable<IFacturaLinea> LineasReales => Lineas.Where(x => x.Cantidad != 0);
    }
}
