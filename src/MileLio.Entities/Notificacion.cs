/*
 * Dated message addressed by ID to a branch and a user, with no navigation properties.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Notificacion : EntityBase<Notificacion>
    {
        [Key]
        public long IDNotificacion { get; set; }
        public long IDSucursal { get; set; }
        public long IDUsuario { get; set; }
        public DateTime Fecha { get; set; }
        public string Mensaje { get; set; }
    }
}
