/*
 * Plain data holder of user and employee fields, with no key attribute and no base class.
 */
namespace MileLio.Entities
{
    public class VendedorSelectionData
    {
        public long IDUsuario { get; set; }
        public string NombreUsuario { get; set; }
        public string Nombre { get; set; }
        public string Apellido { get; set; }
        public long IDTipoEmpleado { get; set; }
    }
}
