/*
 * Base for branch-level business managers: forwards user, branch and the branch's company to
 * BLManager, keeps the POS, and throws ErrorDeProgramacionException when branch or POS is missing.
 */
using MileLio.Common.BL;
using MileLio.Commons.Exceptions;
using MileLio.Entities;

namespace MileLio.Branch.BL
{
    public abstract class BranchBLManager : BLManager
    {
        private Entities.POS pos;


        protected POS Pos
        {
            get { return pos; }
            set { pos = value; }
        }

        public BranchBLManager(MileLioEntities context, Usuario usuario, Sucursal sucursal, POS pos)
            : base(context, usuario, sucursal != null ? sucursal.Empresa : null, sucursal)
        {
            Pos = pos;

            // A null branch passes the base a null company too; this check rejects it.
            if (Sucursal == null)
                throw new ErrorDeProgramacionException("NO SE SETEO LA SUCURSAL EN EL MANAGER");

            if (Pos == null)
                throw new ErrorDeProgramacionException("NO SE SETEO EL POS EN EL MANAGER");
        }
    }
}
