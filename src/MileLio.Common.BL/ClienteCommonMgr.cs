/*
 * Resolves the discount and price list that a customer category brings, treating a null category
 * as none.
 */
using System.Linq;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class ClienteCommonMgr : BLManager
    {
        public ClienteCommonMgr(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
            : base(context, usuario, empresa, sucursal)
        {
        }

        public decimal GetDescuentoCategoriaCliente(CategoriaCliente categoria)
        {
            return categoria == null ? 0 : categoria.Descuento;
        }

        /// <summary>
        /// A row for this category and branch wins only if it names a price list; otherwise the
        /// category's own list is returned, which may itself be null.
        /// </summary>
        public ListaPrecio GetListaPreciosCategoriaCliente(CategoriaCliente categoria)
        {
            if (categoria == null)
                return null;
            var deSucursal = Context.EmptyCategoriaClienteSucursalSet
                .FirstOrDefault(x => x.IDCategoriaCliente == categoria.IDCategoriaCliente && x.IDSucursal == Sucursal.IDSucursal && x.IDListaPrecio.HasValue);
            return deSucursal != null ? deSucursal.ListaPrecio : categoria.ListaPrecio;
        }
    }
}
