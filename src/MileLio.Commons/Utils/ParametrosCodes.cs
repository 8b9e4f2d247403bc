/*
 * Configuration parameter codes as string constants, each equal to its own identifier.
 * TICKET_CAMBIO_HEADER, TICKET_CAMBIO_FOOTER and TXT_LIN_FACTURA also appear by name in the
 * Messages and ExceptionsMsgs texts about undefined parameters.
 */
namespace MileLio.Commons.Utils
{
    public static class ParametrosCodes
    {
        public const string CONTROL_FECHA_DOCUMENTO_MANUAL = "CONTROL_FECHA_DOCUMENTO_MANUAL";
        public const string REPLICACION_BD_PUBLICADOR = "REPLICACION_BD_PUBLICADOR";
        public const string REPLICACION_BD_SUSCRIPTOR = "REPLICACION_BD_SUSCRIPTOR";
        public const string REPLICACION_PUBLICACION = "REPLICACION_PUBLICACION";
        public const string REPLICACION_PUBLICADOR = "REPLICACION_PUBLICADOR";
        public const string REPLICACION_SUSCRIPTOR = "REPLICACION_SUSCRIPTOR";
        public const string RUTA_ARCH_CONECION_VAL_TC = "RUTA_ARCH_CONECION_VAL_TC";
        public const string SERVER_SWITCH_FINANCIERO = "SERVER_SWITCH_FINANCIERO";
        public const string TICKET_CAMBIO_FOOTER = "TICKET_CAMBIO_FOOTER";
        public const string TICKET_CAMBIO_HEADER = "TICKET_CAMBIO_HEADER";
        /// <summary>
        /// ParametrosValues lists the values for this code, each prefixed with this name.
        /// VALIDADOR_TX_CREDITO works the same way.
        /// </summary>
        public const string TRANSF_SALDO_CIERRE_CAJA = "TRANSF_SALDO_CIERRE_CAJA";
        public const string TXT_LIN_FACTURA = "TXT_LIN_FACTURA";
        public const string VALIDADOR_TX_CREDITO = "VALIDADOR_TX_CREDITO";
    }
}
