/*
 * Carries a cash count being prepared: the box, date, type, comments, related opening count,
 * responsible user, audit state, difference and one ArqueoValorCajaDTO per counted value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class ArqueoCajaDTO
    {
        public Caja Caja { get; set; }
        public DateTime Fecha { get; set; }
        public List<ArqueoValorCajaDTO> Valores { get; set; } = new List<ArqueoValorCajaDTO>();
        public TipoArqueo TipoArqueo { get; set; }
        public string Comentarios { get; set; }
        public ArqueoCaja AperturaCaja { get; set; }
        public Usuario UsuarioResponsable { get; set; }
        public EstadoAuditoria EstadoAuditoria { get; set; }
        public decimal MontoDiferencia { get; set; }
        /// <summary>
        /// MemberwiseClone copies every property by reference, then Valores is replaced with clones
        /// of each value, so editing amounts on the copy leaves the original untouched while Caja,
        /// AperturaCaja and the other entities stay shared.
        /// </summary>
        public ArqueoCajaDTO Clone()
        {
            var copia = (ArqueoCajaDTO)MemberwiseClone();
            copia.Valores = Valores.Select(x => x.Clone()).ToList();
            return copia;
        }
    }
}
