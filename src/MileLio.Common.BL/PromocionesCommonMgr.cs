/*
 * Applies percentage promotions to an invoice and returns the total discount they gave; when that
 * total is not zero the invoice totals are recomputed and a single payment term follows the new
 * total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class PromocionesCommonMgr : BLManager
    {
        public PromocionesCommonMgr(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
            : base(context, usuario, empresa, sucursal)
        {
        }

        public decimal EjecutarPromociones(Factura factura, List<PromocionEnGrupo> promociones, List<VariableNegocio> variables)
        {
            decimal total = 0;
            // Only promotions in force on the invoice date, both ends inclusive, open-ended when
            // VigenciaHasta is null.
            foreach (var enGrupo in promociones.Where(x => x.Promocion.VigenciaDesde <= factura.FechaDocumento
                                                          && (!x.Promocion.VigenciaHasta.HasValue || x.Promocion.VigenciaHasta >= factura.FechaDocumento)))
            {
                var promo = enGrupo.Promocion;
                decimal descuentoPromo = 0;
                foreach (var linea in factura.Lineas)
                {
                    // Each promotion takes its percent of the line after the line discount, not
                    // after earlier promotions, so promotions do not compound; e.g. 2 x 100 with a
                    // 10% line discount and a 5% promotion gives 9.00.
                    var descuento = Math.Round(linea.Cantidad * linea.PrecioUnitario * (1 - linea.Descuento / 100) * promo.PorcentajeDescuento / 100, 2);
                    // Adds to any promotion discount the line already carries; the amount is
                    // recorded per line here and, summed, once on the invoice below.
                    linea.DescuentoPromoReglas += descuento;
                    linea.PromocionesAplicadas.Add(new PromocionAplicada { IDPromocion = promo.IDPromocion, IDPromocionesGrupo = enGrupo.IDPromocionesGrupo, DescuentoAplicado = descuento, FactorPuntosGenerados = promo.FactorPuntos });
                    descuentoPromo += descuento;
                }
                factura.PromocionesAplicadas.Add(new PromocionAplicada { IDPromocion = promo.IDPromocion, IDPromocionesGrupo = enGrupo.IDPromocionesGrupo, DescuentoAplicado = descuentoPromo, FactorPuntosGenerados = promo.FactorPuntos });
                total += descuentoPromo;
            }
            if (total != 0)
            {
                // recalcularLineas is true so that each TotalLinea picks up its new
                // DescuentoPromoReglas.
                new FacturacionCommonMgr(Context, CallerUser, Empresa, Sucursal).CalculateFacturaTotals(factura, true);
                // lo adeudado en el unico termino de pago sigue al nuevo total
                if (factura.TerminosPago.Count == 1)
                    factura.TerminosPago[0].Monto = factura.TotalFinalIVAIncl;
            }
            return total;
        }
    }
}
