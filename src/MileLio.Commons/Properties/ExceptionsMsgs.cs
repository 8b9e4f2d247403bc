/*
 * Spanish exception message templates kept as constants and filled with string.Format, where {n}
 * takes the n-th argument. EntityNotFoundException uses EntityNotFound, and the rest serve their
 * named operations.
 */
namespace MileLio.Commons.Properties
{
    public static class ExceptionsMsgs
    {
        public const string AnulacionFactura_CajaCerrada = "La caja del POS está cerrada: no se puede anular la factura.";
        public const string AnulacionFactura_CajaFacturaYaCerrada = "La caja en la que se emitió la factura {0} ya fue cerrada.";
        public const string AnulacionFactura_FacturaValeUsado = "El vale de la factura fue usado el {0}.";
        public const string AnulacionFactura_FacturaYaAnulada = "La factura {0} ya fue anulada.";
        public const string AnulacionFactura_PosFacturaNoCorrespondeALogueado = "La factura {0} no fue emitida en este POS.";
        public const string AnulacionFactura_PosSinCaja = "El POS no tiene caja asignada.";
        public const string AnulacionFactura_TipoDocNoAdmiteCancelacion = "El tipo de documento {0} no admite cancelación.";
        public const string ArqueoCaja_ValoresNegativos = "El arqueo no puede tener valores negativos.";
        public const string CreateMovimientoCaja_CajaPOSNull = "El POS no tiene caja asignada.";
        public const string DocumentoPrintPreview_ReportNotConfigured = "No hay reporte configurado para el tipo de documento {0}.";
        /// <summary>
        /// {0} takes the entity type name and {1} the ID, in that order.
        /// </summary>
        public const string EntityNotFound = "No se encontró {0} con ID {1}.";
        /// <summary>
        /// Takes three arguments, {0} to {2}, in the same order as the Facturacion_Manual message
        /// that follows it.
        /// </summary>
        public const string Facturacion_Manual_Existe_NumeroAnteriorYFechaPosterior = "Existe el documento {0}-{1} con número anterior y fecha posterior ({2}).";
        public const string Facturacion_Manual_Existe_NumeroPosteriorYFechaAnterior = "Existe el documento {0}-{1} con número posterior y fecha anterior ({2}).";
        public const string ParameterNotConfigured = "El parámetro {0} no está configurado.";
        /// <summary>
        /// Has no placeholder, so it needs no arguments. It names the TXT_LIN_FACTURA code from
        /// ParametrosCodes.
        /// </summary>
        public const string TXT_LIN_FACTURA_NotDefinedException = "No está definido el parámetro TXT_LIN_FACTURA.";
        public const string TipoMovimientoCaja_NotFound = "No existe el tipo de movimiento de caja {0}.";
    }
}
