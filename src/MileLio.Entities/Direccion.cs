/*
 * Address entity with a single-line ToString.
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Direccion : EntityBase<Direccion>
    {
        [Key]
        public long IDDireccion { get; set; }
        public string Calle { get; set; }
        public string Numero { get; set; }
        public string Ciudad { get; set; }
        /// <summary>
        /// Joins Calle and Numero, then trims. For example, Calle null, Numero "12" and Ciudad "X"
        /// give "12, X", and a blank Ciudad drops the comma suffix entirely.
        /// </summary>
        public override string ToString()
        {
            return (Calle + " " + Numero).Trim() + (string.IsNullOrWhiteSpace(Ciudad) ? "" : ", " + Ciudad);
        }
    }
}
