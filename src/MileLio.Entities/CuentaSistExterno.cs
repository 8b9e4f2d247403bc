/*
 * Links one Cliente to one SistemaExterno. Cliente.CuentasSistExterno holds these rows.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class CuentaSistExterno : EntityBase<CuentaSistExterno>
    {
        [Key]
        public long IDCuentaSistExterno { get; set; }
        public long IDCliente { get; set; }
        public Cliente Cliente { get; set; }
        public long IDSistemaExterno { get; set; }
        public SistemaExterno SistemaExterno { get; set; }
    }
}
