/*
 * Entity that has only its IDArea key, marked with [Key].
 */
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Area : EntityBase<Area>
    {
        [Key]
        public long IDArea { get; set; }
    }
}
