/*
 * Branch-side gadget facade: the constructor replaces the base facade with a BranchFacade built
 * from the IDs of user, branch and POS, and the branch's current objectives are read through it.
 */
using System.Collections.Generic;
using MileLio.Server.BL.Model.ReportsDTO;
using MileLio.Common.BL;
using MileLio.Entities;

namespace MileLio.Branch.BL
{
    public class GadgetBranchFacade : GadgetCommonFacade
    {
        /// <summary>
        /// Null if base.Facade is later set to anything other than a BranchFacade.
        /// </summary>
        private BranchFacade Facade
        {
            get { return base.Facade as BranchFacade; }
        }

        public GadgetBranchFacade(Usuario usuario, Sucursal sucursal, POS pos)
            : base(usuario, sucursal, sucursal.Empresa, false, pos)
        {
            base.Facade = new BranchFacade(IDsHelper.GetEntityID(usuario), IDsHelper.GetEntityID(sucursal), IDsHelper.GetEntityID(pos));
        }

        public List<RptObjetivoSucursal> GetObjetivosActualesSucursal(bool includeObjetivoDiario)
        {
            return Facade.GetObjetivosActualesSucursal(IDsHelper.GetEntityID(Sucursal), includeObjetivoDiario);
        }
    }
}
