/*
 * Allowed values for codes in ParametrosCodes. Each constant equals its identifier and starts with
 * the code it belongs to.
 */
namespace MileLio.Commons.Utils
{
    public static class ParametrosValues
    {
        public const string TRANSF_SALDO_CIERRE_CAJA_Solo_Fondo_Fijo = "TRANSF_SALDO_CIERRE_CAJA_Solo_Fondo_Fijo";
        public const string TRANSF_SALDO_CIERRE_CAJA_Todo_Efectivo = "TRANSF_SALDO_CIERRE_CAJA_Todo_Efectivo";
        public const string TRANSF_SALDO_CIERRE_CAJA_Transfiere = "TRANSF_SALDO_CIERRE_CAJA_Transfiere";
        public const string VALIDADOR_TX_CREDITO_TransAct = "VALIDADOR_TX_CREDITO_TransAct";
    }
}
