/*
 * Holds a list of PlanPagos that starts empty rather than null, so callers can add to it without a
 * check.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MileLio.Entities
{
    public class Planilla : EntityBase<Planilla>
    {
        [Key]
        public long IDPlanilla { get; set; }
        public List<PlanPagos> PlanesPagos { get; set; } = new List<PlanPagos>();
    }
}
