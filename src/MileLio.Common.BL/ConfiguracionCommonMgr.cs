/*
 * Reads configuration for a branch: parameter values resolved from branch to company to default,
 * printer mappings per POS and document type, and form numerators per POS.
 * GetValorParametroConfigurado and GetMapeoImpresoraVouchersTC turn a missing setting into a
 * BusinessException, while the other lookups return null or an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class ConfiguracionCommonMgr : BLManager
    {
        /// <summary>
        /// Fixed document-type id under which each POS's voucher printer mapping is stored.
        /// </summary>
        private const long IDTipoDocumentoVoucherTC = -2000L;

        public ConfiguracionCommonMgr(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
            : base(context, usuario, empresa, sucursal)
        {
        }

        /// <summary>
        /// Resolution order: the instance for this branch, then a company-wide instance with no
        /// branch for the branch's company, then, if usarValorDefault is set, an unsaved
        /// ParametroInst carrying ValorDefault. An unknown code returns null even when a default is
        /// requested.
        /// </summary>
        public ParametroInst GetValorParametro(Sucursal sucursal, string codigo, bool usarValorDefault = false)
        {
            var parametro = Context.EmptyParametroSet.FirstOrDefault(x => x.Codigo == codigo);
            if (parametro == null)
                return null;
            var instancias = Context.EmptyParametroInstSet.Where(x => x.IDParametro == parametro.IDParametro).ToList();
            var inst = instancias.FirstOrDefault(x => x.IDSucursal == sucursal.IDSucursal)
                       ?? instancias.FirstOrDefault(x => x.IDSucursal == null && x.IDEmpresa == sucursal.IDEmpresa);
            if (inst == null && usarValorDefault && parametro.ValorDefault != null)
                inst = new ParametroInst { IDParametro = parametro.IDParametro, Parametro = parametro, ValorPrimitivo = parametro.ValorDefault };
            return inst;
        }

        // Sin valor, el parametro no esta configurado
        public ParametroInst GetValorParametroConfigurado(Sucursal sucursal, string codigo, bool usarValorDefault)
        {
            var param = GetValorParametro(sucursal, codigo, usarValorDefault);
            // A value made only of whitespace counts as not configured, just like a missing one.
            if (param == null || StringUtils.IsNullOrWhiteSpace(param.ValorPrimitivo))
                throw new BusinessException(StringUtils.FormatString(ExceptionsMsgs.ParameterNotConfigured, codigo), ExceptionType.FORMATTED);
            return param;
        }

        public MapeoImpresora FindMapeoImpresoraLocal(EntityID<TipoDocumento> tipoDocumento, EntityID<POS> pos)
        {
            return Context.EmptyMapeoImpresoraSet.FirstOrDefault(x => x.IDPOS == pos.ID && x.IDTipoDocumento == tipoDocumento.ID);
        }

        public MapeoImpresora GetMapeoImpresoraVouchersTC(long idPos)
        {
            var mapeo = FindMapeoImpresoraLocal(new EntityID<TipoDocumento>(IDTipoDocumentoVoucherTC), new EntityID<POS>(idPos));
            if (mapeo == null)
                throw new BusinessException(Messages.MapeoImpresora_VoucherTCNoConfigurado);
            return mapeo;
        }

        public List<FormularioNumerador> GetFormulariosDeDocumentosPOS(EntityID<POS> pos, string codigoValorParam)
        {
            return Context.EmptyFormularioNumeradorSet.Where(x => x.IDPOS == pos.ID && x.TipoDocumento.CodigoFormulario == codigoValorParam).ToList();
        }
    }
}
