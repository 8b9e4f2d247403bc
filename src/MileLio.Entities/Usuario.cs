/*
 * A login account with name, password text and an enabled flag, optionally linked to an Empleado
 * and to a photo Imagen.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Usuario : EntityBase<Usuario>
    {
        [Key]
        public long IDUsuario { get; set; }
        public string NombreUsuario { get; set; }
        public string Password { get; set; }
        public bool Habilitado { get; set; }
        public long? IDEmpleado { get; set; }
        public Empleado Empleado { get; set; }
        public long? IDFoto { get; set; }
        public Imagen Foto { get; set; }
    }
}
