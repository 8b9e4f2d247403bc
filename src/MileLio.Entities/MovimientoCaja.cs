/*
 * Cash movement linked to a Caja, a currency and a payment-method type. It can also link to an
 * opening count, a document and a FacturaMedioPago, and it carries a time, amount, rate and text
 * fields. The Documento setter keeps the document's MovimientosCaja list in step with this side of
 * the link.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class MovimientoCaja : EntityBase<MovimientoCaja>
    {
        [Key]
        public long IDMovimientoCaja { get; set; }
        public long IDTipoMovimientoCaja { get; set; }
        public long IDCaja { get; set; }
        public Caja Caja { get; set; }
        public long IDMoneda { get; set; }
        public Moneda Moneda { get; set; }
        public long IDTipoMedioPago { get; set; }
        public long? IDPlanPagos { get; set; }
        public long? IDTipoDocVale { get; set; }
        public long? IDArqueoApertura { get; set; }
        public ArqueoCaja ArqueoApertura { get; set; }
        public long? IDDocumento { get; set; }
        private Documento documento;
        public Documento Documento
        {
            get { return documento; }
            // Adds this movement to the new document's list unless that same instance is already
            // there, so assigning it twice adds it once. Setting null or another document leaves
            // it in the previous list and does not change IDDocumento.
            set
            {
                documento = value;
                if (value != null && !value.MovimientosCaja.Contains(this))
                    value.MovimientosCaja.Add(this);
            }
        }
        public long? IDFacturaMedioPago { get; set; }
        public FacturaMedioPago FacturaMedioPago { get; set; }
        public DateTime FechaHora { get; set; }
        public decimal Monto { get; set; }
        public decimal Cotizacion { get; set; }
        public string Descripcion { get; set; }
        public string NroComprobante { get; set; }
        public string BatchID { get; set; }
        public bool Manual { get; set; }
    }
}
