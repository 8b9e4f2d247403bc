/*
 * Cliente subtype that adds an optional default TerminoPago, a Vendedor Empleado and DatosEmpresa,
 * each as a nullable ID plus its navigation property.
 */
namespace MileLio.Entities
{
    public class ClienteMayorista : Cliente
    {
        public long? IDTerminoPagoDefault { get; set; }
        public TerminoPago TerminoPagoDefault { get; set; }
        public long? IDVendedor { get; set; }
        public Empleado Vendedor { get; set; }
        public long? IDDatosEmpresa { get; set; }
        public DatosEmpresa DatosEmpresa { get; set; }
    }
}
