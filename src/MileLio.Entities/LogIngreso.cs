/*
 * Timestamped record of a user by ID, with the user's name stored as separate text alongside.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class LogIngreso : EntityBase<LogIngreso>
    {
        [Key]
        public long IDLogIngreso { get; set; }
        public long IDUsuario { get; set; }
        public string NombreUsuario { get; set; }
        public DateTime FechaHora { get; set; }
    }
}
