/*
 * Branch-scoped configuration lookups over the shared Context: listing the branch's cash boxes,
 * resolving a card number to its registered bank identification, and creating or updating such
 * identifications keyed by BIN. Writes go only through Context.ApplyChanges, so the caller must
 * save.
 */
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Branch.BL
{
    public class ConfiguracionMgr : BranchBLManager
    {
        public ConfiguracionMgr(MileLioEntities context, Usuario usuario, Sucursal sucursal, POS pos)
            : base(context, usuario, sucursal, pos)
        {
        }

        internal List<Caja> GetAllCajasDeSucursal()
        {
            // Only cash boxes whose IDSucursal is the manager's branch are returned.
            return Context.EmptyCajaSet.Where(x => x.IDSucursal == Sucursal.IDSucursal).ToList();
        }

        // El BIN registrado mas largo que es prefijo del BIN leido de la tarjeta
        internal IdentificacionTarjetaBanco CheckBINTarjeta(string bin)
        {
            // A null or blank BIN returns null without querying.
            if (StringUtils.IsNullOrWhiteSpace(bin))
                return null;
            // For example, with "4" and "4509" registered, a read BIN "450912" starts with both,
            // and the longer "4509" is returned with its Banco and TarjetaCredito loaded.
            return Context.EmptyIdentificacionTarjetaBancoSet.Include(x => x.Banco).Include(x => x.TarjetaCredito)
                .Where(x => bin.StartsWith(x.BIN)).OrderByDescending(x => x.BIN.Length).FirstOrDefault();
        }

        internal void SaveIdentificacionTarjetaBanco(EntityID<Banco> banco, EntityID<TarjetaCredito> tarjeta, EntityID<Pais> pais, string bin, int largoNumero)
        {
            // The lookup is by exact BIN, so an existing row with that BIN is updated rather than
            // duplicated.
            var identificacion = Context.EmptyIdentificacionTarjetaBancoSet.FirstOrDefault(x => x.BIN == bin)
                ?? new IdentificacionTarjetaBanco { BIN = bin };
            // Tracking starts before the assignments so they are recorded for ApplyChanges.
            identificacion.StartTracking();
            // banco, tarjeta and pais are dereferenced with no null check, so callers must pass
            // all three.
            identificacion.IDBanco = banco.ID;
            identificacion.IDTarjetaCredito = tarjeta.ID;
            identificacion.IDPais = pais.ID;
            identificacion.LargoNumero = largoNumero;
            Context.ApplyChanges(identificacion);
        }
    }
}
