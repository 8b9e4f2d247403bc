/*
 * Company entity with its local currency, optional commercial group, country, VAT tax, default
 * payment term, tax registration number and list of branches.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MileLio.Entities
{
    public class Empresa : EntityBase<Empresa>
    {
        [Key]
        public long IDEmpresa { get; set; }
        /// <summary>
        /// ForeignKeyOf(typeof(Empresa), "Moneda") returns IDMonedaLocal through this attribute,
        /// instead of falling back to an "IDMoneda" property.
        /// </summary>
        [ForeignKey("Moneda")]
        public long IDMonedaLocal { get; set; }
        public Moneda Moneda { get; set; }
        public long? IDGrupoComercial { get; set; }
        public GrupoComercial GrupoComercial { get; set; }
        public long IDPais { get; set; }
        public long? IDImpuestoIVA { get; set; }
        public long? IDTerminoPagoDefault { get; set; }
        public TerminoPago TerminoPagoDefault { get; set; }
        public string NroRegImpositivo { get; set; }
        public string CodigoValidacionTC { get; set; }
        public List<Sucursal> Sucursales { get; set; } = new List<Sucursal>();
    }
}
