/*
 * Cash count for a Caja, typed by TipoArqueo. It holds the responsible user, audit state,
 * difference and sales totals, delivery data and its value lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MileLio.Commons.Utils;

namespace MileLio.Entities
{
    public class ArqueoCaja : EntityBase<ArqueoCaja>
    {
        [Key]
        public long IDArqueoCaja { get; set; }
        public DateTime Fecha { get; set; }
        public string Comentarios { get; set; }
        public long? IDAperturaCaja { get; set; }
        /// <summary>
        /// Self-reference: the nullable IDAperturaCaja points to another ArqueoCaja.
        /// </summary>
        public ArqueoCaja AperturaCaja { get; set; }
        public long IDCaja { get; set; }
        public Caja Caja { get; set; }
        public long IDUsuarioResponsable { get; set; }
        public Usuario UsuarioResponsable { get; set; }
        public TipoArqueo TipoArqueo { get; set; }
        public EstadoAuditoria EstadoAuditoria { get; set; }
        public decimal MontoDiferencia { get; set; }
        public decimal TotalVentasML { get; set; }
        public DateTime? FechaEntrega { get; set; }
        public string ComentariosEntrega { get; set; }
        /// <summary>
        /// Starts as an empty list, so Valores is non-null on a new instance.
        /// </summary>
        public List<ArqueoValorCaja> Valores { get; set; } = new List<ArqueoValorCaja>();
    }
}
