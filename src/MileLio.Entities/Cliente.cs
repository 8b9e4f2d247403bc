/*
 * Abstract base for ClienteMayorista and ClienteRetail. It holds identity, names, a suspension
 * flag, tax data, an optional category and a list of external system accounts.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MileLio.Entities
{
    public abstract class Cliente : EntityBase<Cliente>
    {
        [Key]
        public long IDCliente { get; set; }
        public string Nombre { get; set; }
        public string Apellido { get; set; }
        public string DocumentoIdentidad { get; set; }
        /// <summary>
        /// Joins Nombre and Apellido with a space, treating null as empty, then trims. With only
        /// Apellido "X" set, it yields "X".
        /// </summary>
        public string FullNombre => ((Nombre ?? "") + " " + (Apellido ?? "")).Trim();
        public bool Suspendido { get; set; }
        public string EmpresaCliente { get; set; }
        public string NumeroRegistroImpositivo { get; set; }
        public long? IDCategoriaCliente { get; set; }
        public CategoriaCliente CategoriaCliente { get; set; }
        /// <summary>
        /// Returns CategoriaCliente unchanged.
        /// </summary>
        public CategoriaCliente CategoriaClienteReal => CategoriaCliente;
        /// <summary>
        /// [NotMapped] keeps this property and the next out of the database mapping, so their
        /// values live only in memory.
        /// </summary>
        [NotMapped]
        public decimal CategoriaClienteRetailDescuento { get; set; }
        [NotMapped]
        public ListaPrecio CategoriaClienteRetailListaPrecios { get; set; }
        public List<CuentaSistExterno> CuentasSistExterno { get; set; } = new List<CuentaSistExterno>();
    }
}
