/*
 * Row linking a BIN string and an int LargoNumero to a Banco and a TarjetaCredito, each with an ID
 * and a navigation, plus an IDPais with no navigation.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class IdentificacionTarjetaBanco : EntityBase<IdentificacionTarjetaBanco>
    {
        [Key]
        public long IDIdentificacionTarjetaBanco { get; set; }
        public long IDBanco { get; set; }
        public Banco Banco { get; set; }
        public long IDTarjetaCredito { get; set; }
        public TarjetaCredito TarjetaCredito { get; set; }
        public long IDPais { get; set; }
        public string BIN { get; set; }
        public int LargoNumero { get; set; }
    }
}
