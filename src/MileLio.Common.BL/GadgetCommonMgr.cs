/*
 * Finds the gadget implementations a POS may show: the implementation ids registered for a gadget
 * type and POS filter those created by DocumentoCommonMgr.CreateImplementaciones.
 */
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class GadgetCommonMgr : BLManager
    {
        public GadgetCommonMgr(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
            : base(context, usuario, empresa, sucursal)
        {
        }

        public IGadget GetGadget(GadgetType tipo, long implGadget, POS pos)
        {
            // Null when that implementation is not registered for this type and POS.
            return GetAllAvailableGadgets(tipo, pos).FirstOrDefault(x => x.IDImplementacion == implGadget);
        }

        public List<IGadget> GetAllAvailableGadgets(GadgetType tipo, POS pos)
        {
            var registrados = Context.EmptyGadgetSet.Where(x => x.Tipo == tipo && x.IDPOS == pos.IDPOS).Select(x => x.ImplGadget).ToList();
            return DocumentoCommonMgr.CreateImplementaciones<IGadget>().Where(x => registrados.Contains(x.IDImplementacion)).ToList();
        }
    }
}
