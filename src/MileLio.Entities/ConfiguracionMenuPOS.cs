/*
 * Menu entry for one POS that points to a TipoDocumento, with its TipoDoc kind, an int Orden and
 * an EsDefault flag.
 */
using System.ComponentModel.DataAnnotations;
using MileLio.Commons.Utils;

namespace MileLio.Entities
{
    public class ConfiguracionMenuPOS : EntityBase<ConfiguracionMenuPOS>
    {
        [Key]
        public long IDConfiguracionMenuPOS { get; set; }
        public long IDPOS { get; set; }
        public long IDTipoDocumento { get; set; }
        public TipoDocumento TipoDocumento { get; set; }
        public TipoDoc TipoDoc { get; set; }
        /// <summary>
        /// Integer position of this entry among the POS's menu entries.
        /// </summary>
        public int Orden { get; set; }
        public bool EsDefault { get; set; }
    }
}
