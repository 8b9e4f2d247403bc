/*
 * Invoice abstraction that exposes only its real lines as IFacturaLinea items.
 */
using System.Collections.Generic;

namespace MileLio.Commons.Interfaces
{
    public interface IFactura
    {
        IEnumerable<IFacturaLinea> LineasReales { get; }
    }
}
