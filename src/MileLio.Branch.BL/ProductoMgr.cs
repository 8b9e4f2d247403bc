/*
 * Finds a product of the current company by code: the product code is tried first, then a barcode
 * of any of its SKUs.
 */
using System.Linq;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Branch.BL
{
    public class ProductoMgr : BranchBLManager
    {
        public ProductoMgr(MileLioEntities context, Usuario usuario, Sucursal sucursal, POS pos)
            : base(context, usuario, sucursal, pos)
        {
        }

        internal ProductoEmpresa GetProductoByCode(string code)
        {
            if (StringUtils.IsNullOrWhiteSpace(code))
                return null;
            // Surrounding spaces are removed, so " 123 " matches "123".
            code = code.Trim();
            // A product code match wins over a barcode with the same text.
            return Context.EmptyProductoEmpresaSet.FirstOrDefault(x => x.IDEmpresa == Empresa.IDEmpresa && x.Codigo == code)
                ?? Context.EmptyCodigoBarrasSet.Where(x => x.Codigo == code && x.SKUEmpresa.ProductoEmpresa.IDEmpresa == Empresa.IDEmpresa)
                    .Select(x => x.SKUEmpresa.ProductoEmpresa).FirstOrDefault();
        }
    }
}
