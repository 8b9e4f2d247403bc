/*
 * Entity keyed by IDDeposito, with an IDUbicacionDefault that is nullable and so may be absent.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Deposito : EntityBase<Deposito>
    {
        [Key]
        public long IDDeposito { get; set; }
        public long? IDUbicacionDefault { get; set; }
    }
}
