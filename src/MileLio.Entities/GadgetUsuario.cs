/*
 * Per-user counterpart of Gadget: a GadgetType and ImplGadget value tied to IDUsuario, plus an int
 * Pagina.
 */
using System.ComponentModel.DataAnnotations;
using MileLio.Commons.Utils;

namespace MileLio.Entities
{
    public class GadgetUsuario : EntityBase<GadgetUsuario>
    {
        [Key]
        public long IDGadgetUsuario { get; set; }
        public long IDUsuario { get; set; }
        public GadgetType Tipo { get; set; }
        public long ImplGadget { get; set; }
        public int Pagina { get; set; }
    }
}
