/*
 * Base for the business managers: it stores the context and the caller's user, company and branch
 * given at construction, which subclasses read but cannot replace.
 */
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public abstract class BLManager
    {
        protected BLManager(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
        {
            Context = context;
            CallerUser = usuario;
            Empresa = empresa;
            Sucursal = sucursal;
        }
        /// <summary>
        /// The manager never disposes the context; its creator owns it, and managers built on the
        /// same context share its tracked changes.
        /// </summary>
        protected MileLioEntities Context { get; private set; }
        protected Usuario CallerUser { get; private set; }
        protected Empresa Empresa { get; private set; }
        protected Sucursal Sucursal { get; private set; }
    }
}
