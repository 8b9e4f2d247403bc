/*
 * A branch of an Empresa with an optional sales Deposito and Direccion, contact and printing text,
 * and the POS, payment types, financial promotions, payment plans and other branches linked to it;
 * every list starts empty rather than null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Sucursal : EntityBase<Sucursal>
    {
        /// <summary>
        /// Leaves every list empty and every other value at its default.
        /// </summary>
        public Sucursal()
        {
        }
        /// <summary>
        /// Sets only the name and key; IDEmpresa stays 0 and Empresa null until assigned.
        /// </summary>
        public Sucursal(string nombre, long id)
        {
            Nombre = nombre;
            IDSucursal = id;
        }
        [Key]
        public long IDSucursal { get; set; }
        public string Nombre { get; set; }
        public long IDEmpresa { get; set; }
        public Empresa Empresa { get; set; }
        public long? IDDepositoVentas { get; set; }
        public Deposito DepositoVentas { get; set; }
        public long? IDDireccion { get; set; }
        public Direccion Direccion { get; set; }
        public string Telefono1 { get; set; }
        public string MensajeImpresion { get; set; }
        public string CodigoValidacionTC { get; set; }
        public List<POS> POSs { get; set; } = new List<POS>();
        public List<TipoMedioPago> TiposMediosPagoHabilitados { get; set; } = new List<TipoMedioPago>();
        public List<PromocionFinanciera> PromocionesFinancieras { get; set; } = new List<PromocionFinanciera>();
        public List<PlanPagos> PlanesPagos { get; set; } = new List<PlanPagos>();
        /// <summary>
        /// Refers to other Sucursal rows of this same type, so a branch can list several others.
        /// </summary>
        public List<Sucursal> SucursalesAutorizadasRecepcionVale { get; set; } = new List<Sucursal>();
    }
}
