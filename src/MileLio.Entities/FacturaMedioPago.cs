/*
 * One payment entry of a Factura. It holds a payment-method type, currency, exchange rate and
 * amount, plus optional field groups for cheques, external payments, credit cards, loyalty cards
 * and vouchers, each with prefixed foreign keys. Those keys don't follow the "ID" + navigation
 * naming, so [ForeignKey] pairs each with its navigation, and both mapping and ForeignKeyOf rely
 * on that.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;

namespace MileLio.Entities
{
    public class FacturaMedioPago : EntityBase<FacturaMedioPago>, IFacturaMedioPagoTC
    {
        [Key]
        public long IDFacturaMediopago { get; set; }
        public long IDFactura { get; set; }
        public Factura Factura { get; set; }
        public long? IDTipoMedioPago { get; set; }
        public TipoMedioPago TipoMedioPago { get; set; }
        /// <summary>
        /// Reads TipoMedioPago directly, so it throws NullReferenceException when that navigation
        /// isn't loaded, even if IDTipoMedioPago is set.
        /// </summary>
        public TipoMPago TipoMPago => TipoMedioPago.TipoMPago;
        public long? IDMoneda { get; set; }
        public Moneda Moneda { get; set; }
        public long? IDCotizacion { get; set; }
        public MonedaCotizacion Cotizacion { get; set; }
        public decimal Monto { get; set; }
        public string Descripcion { get; set; }
        public string EfectivoComentarios { get; set; }
        /// <summary>
        /// For example, ForeignKeyOf(typeof(FacturaMedioPago), "ChequeBanco") finds ChequeIDBanco
        /// through this attribute. Without it, the fallback would look for "IDChequeBanco" and find
        /// nothing, so ReferenceID would return 0 whenever ChequeBanco isn't loaded.
        /// </summary>
        [ForeignKey("ChequeBanco")]
        public long? ChequeIDBanco { get; set; }
        public Banco ChequeBanco { get; set; }
        public DateTime? ChequeFecha { get; set; }
        public string ChequeSerie { get; set; }
        public string ChequeNumero { get; set; }
        public string ChequeTitular { get; set; }
        public string ExternoNumero { get; set; }
        public string ExternoComentarios { get; set; }
        public DateTime? ExternoVencimiento { get; set; }
        [ForeignKey("TarjetaCreditoPlanPagos")]
        public long? TarjetaCreditoIDPlanPagos { get; set; }
        public PlanPagos TarjetaCreditoPlanPagos { get; set; }
        /// <summary>
        /// The attribute's name must match the navigation's name exactly, character for character,
        /// or the pairing is lost.
        /// </summary>
        [ForeignKey("TarjetaCredtioPromocionFinanciera")]
        public long? TarjetaCredtioIDPromocionFinanciera { get; set; }
        public PromocionFinanciera TarjetaCredtioPromocionFinanciera { get; set; }
        [ForeignKey("TarjetaCreditoBanco")]
        public long? TarjetaCreditoIDBanco { get; set; }
        public Banco TarjetaCreditoBanco { get; set; }
        public string TarjetaCreditoNumero { get; set; }
        public string TarjetaCreditoBIN { get; set; }
        public string TarjetaCreditoTitular { get; set; }
        public string TarjetaCreditoDocIdentidad { get; set; }
        public string TarjetaCreditoVencimiento { get; set; }
        public string TarjetaCreditoTipoTarjeta { get; set; }
        public string TarjetaCreditoAutorizacion { get; set; }
        public bool TarjetaCreditoAutorizacionExterna { get; set; }
        public bool TarjetaCreditoAutorizacionManual { get; set; }
        public bool TarjetaCreditoLecturaManual { get; set; }
        public bool TarjetaCreditoEsDevolucion { get; set; }
        public string TarjetaCreditoIDTerminal { get; set; }
        public string TarjetaCreditoCodComercio { get; set; }
        public string TarjetaCreditoLote { get; set; }
        public string TarjetaCreditoNroTicket { get; set; }
        public DateTime? TarjetaCreditoFechaCobro { get; set; }
        public DateTime? TarjetaCreditoFechaDevuelto { get; set; }
        public decimal TarjetaCreditoMontoInteres { get; set; }
        public decimal TarjetaCreditoMontoArancel { get; set; }
        public decimal TarjetaCreditoMontoAbsInteresBanco { get; set; }
        public decimal TarjetaCreditoMontoAbsInteresEmpresa { get; set; }
        public decimal TarjetaCreditoMontoDtoFactura { get; set; }
        [ForeignKey("TarjetaFidFidelizacionCliente")]
        public long? TarjetaFidIDFidelizacionCliente { get; set; }
        public FidelizacionCliente TarjetaFidFidelizacionCliente { get; set; }
        /// <summary>
        /// The attribute makes ForeignKeyOf resolve Vale to ValeIDDocumento.
        /// </summary>
        [ForeignKey("Vale")]
        public long? ValeIDDocumento { get; set; }
        public Vale Vale { get; set; }
        public bool IsValeViaConsulta { get; set; }
        /// <summary>
        /// Not persisted, and separate from Vale, so setting it leaves ValeIDDocumento unchanged.
        /// </summary>
        [NotMapped]
        public Vale ValeTemp { get; set; }
    }
}
