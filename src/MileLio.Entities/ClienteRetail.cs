/*
 * Cliente subtype that adds an optional TipoDocIdentidad plus Fidelizaciones and Direcciones
 * lists, both empty on creation.
 */
using System.Collections.Generic;

namespace MileLio.Entities
{
    public class ClienteRetail : Cliente
    {
        public long? IDTipoDocIdentidad { get; set; }
        public TipoDocIdentidad TipoDocIdentidad { get; set; }
        public List<FidelizacionCliente> Fidelizaciones { get; set; } = new List<FidelizacionCliente>();
        public List<Direccion> Direcciones { get; set; } = new List<Direccion>();
    }
}
