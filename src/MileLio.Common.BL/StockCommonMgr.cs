/*
 * Hands stock movements to the shared Context one at a time through ApplyChanges, in list order.
 * An empty list does nothing.
 */
using System.Collections.Generic;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class StockCommonMgr : BLManager
    {
        public StockCommonMgr(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
            : base(context, usuario, empresa, sucursal)
        {
        }

        public void CreateMovimientosStock(List<MovimientoStock> movimientos)
        {
            foreach (var movimiento in movimientos)
                Context.ApplyChanges(movimiento);
        }
    }
}
