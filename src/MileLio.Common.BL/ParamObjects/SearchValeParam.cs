/*
 * A looked-up voucher, whether it can be used, and a message.
 */
using MileLio.Entities;

namespace MileLio.Common.BL.ParamObjects
{
    public class SearchValeParam
    {
        public Vale Vale { get; set; }
        public bool PuedeUtilizarse { get; set; }
        public string Mensaje { get; set; }
    }
}
