/*
 * Describes a document type: name, internal series, grace days, an optional Imagen, form code,
 * flags for manual entry, returns and cancellation, optional stock and cash movement types and
 * links to two other TipoDocumento rows.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class TipoDocumento : EntityBase<TipoDocumento>
    {
        [Key]
        public long IDTipoDocumento { get; set; }
        public string Nombre { get; set; }
        public string SerieInterna { get; set; }
        public int DiasGraciaVencimiento { get; set; }
        public long? IDImagen { get; set; }
        public Imagen Imagen { get; set; }
        public string CodigoFormulario { get; set; }
        public bool Manual { get; set; }
        public bool EsDevolucion { get; set; }
        public bool AdmiteCancelacion { get; set; }
        /// <summary>
        /// Bare keys with no navigation properties, unlike IDTipoMovimientoCaja just below.
        /// </summary>
        public long? IDTipoMovimientoStockEntrada { get; set; }
        public long? IDTipoMovimientoStockSalida { get; set; }
        public long? IDTipoMovimientoCaja { get; set; }
        public TipoMovimientoCaja TipoMovimientoCaja { get; set; }
        /// <summary>
        /// Both references point back at this same type and may be null.
        /// </summary>
        public long? IDTipoDocContraDoc { get; set; }
        public TipoDocumento TipoDocContraDoc { get; set; }
        public long? IDTipoDocGeneracionVale { get; set; }
        public TipoDocumento TipoDocGeneracionVale { get; set; }
    }
}
