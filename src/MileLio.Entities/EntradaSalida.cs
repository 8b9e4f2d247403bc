/*
 * Timestamped record tied to a user and a branch by ID, carrying a single boolean Entrada flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class EntradaSalida : EntityBase<EntradaSalida>
    {
        [Key]
        public long IDEntradaSalida { get; set; }
        public long IDUsuario { get; set; }
        public long IDSucursal { get; set; }
        public DateTime FechaHora { get; set; }
        public bool Entrada { get; set; }
    }
}
