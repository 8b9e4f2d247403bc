/*
 * Abstract base for documents. It holds the document type, company and branch keys; the optional
 * client, currency and VAT tax; an internal series and number; a date, an amount and a Borrado
 * flag. IDDocumento is the key that subclasses such as Factura report as ID, because KeyOf also
 * sees inherited [Key] properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public abstract class Documento : EntityBase<Documento>
    {
        [Key]
        public long IDDocumento { get; set; }
        public long IDTipoDocumento { get; set; }
        public TipoDocumento TipoDocumento { get; set; }
        public long IDEmpresa { get; set; }
        public Empresa Empresa { get; set; }
        public long IDSucursal { get; set; }
        public Sucursal Sucursal { get; set; }
        public long? IDCliente { get; set; }
        public Cliente Cliente { get; set; }
        public long? IDMoneda { get; set; }
        public Moneda Moneda { get; set; }
        public long? IDImpuestoIVA { get; set; }
        public Impuesto ImpuestoIVA { get; set; }
        public string SerieInterna { get; set; }
        public long NumeroInterno { get; set; }
        /// <summary>
        /// For example, SerieInterna "A" and NumeroInterno 15 give "A-15"; a null series gives
        /// "-15".
        /// </summary>
        public string SerieYNroInterno => SerieInterna + "-" + NumeroInterno;
        public DateTime FechaDocumento { get; set; }
        public decimal Monto { get; set; }
        public bool Borrado { get; set; }
        /// <summary>
        /// Starts empty, so callers can add without null checks. CloneGraph clones each
        /// FormularioDocumento and points its Documento and IDDocumento at the copy.
        /// </summary>
        public List<FormularioDocumento> Formularios { get; set; } = new List<FormularioDocumento>();
        public List<MovimientoCaja> MovimientosCaja { get; set; } = new List<MovimientoCaja>();
    }
}
