/*
 * Abstract base for gadget facades that stores the branch it is given and leaves Facade for
 * subclasses to set.
 */
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public abstract class GadgetCommonFacade
    {
        protected GadgetCommonFacade(Usuario usuario, Sucursal sucursal, Empresa empresa, bool esServidor, POS pos)
        {
            Sucursal = sucursal;
        }
        protected CommonFacade Facade { get; set; }
        protected Sucursal Sucursal { get; private set; }
    }
}
