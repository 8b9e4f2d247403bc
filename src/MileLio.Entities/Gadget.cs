/*
 * Entity tying a GadgetType and a long ImplGadget value to a point of sale through IDPOS.
 */
using System.ComponentModel.DataAnnotations;
using MileLio.Commons.Utils;

namespace MileLio.Entities
{
    public class Gadget : EntityBase<Gadget>
    {
        [Key]
        public long IDGadget { get; set; }
        public GadgetType Tipo { get; set; }
        public long IDPOS { get; set; }
        public long ImplGadget { get; set; }
    }
}
