/*
 * A promotion paired with the id of the promotion group it came from, if any.
 */
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class PromocionEnGrupo
    {
        public Promocion Promocion { get; set; }
        public long? IDPromocionesGrupo { get; set; }
    }
}
