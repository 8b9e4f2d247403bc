/*
 * Spanish user-facing texts and templates kept as constants, grouped by a prefix for the operation
 * that uses them, such as invoice cancellation, cash counts, login and vales. Placeholders {0},
 * {1} and so on are filled by position, as string.Format and StringUtils.FormatString do, so
 * callers must pass the arguments in placeholder order.
 */
namespace MileLio.Commons.Properties
{
    public static class Messages
    {
        public const string AnulacionFactura_CancelacionValeAutoGenerado_ComentarioConcelacion = "Vale autogenerado cancelado por la anulación de su factura.";
        public const string AnulacionFactura_CancelacionValeVendido_ComentarioConcelacion = "Vale vendido cancelado por la anulación de su factura.";
        public const string AnulacionFactura_MedioPago_DescripcionPrefijo = "Anulación";
        /// <summary>
        /// {0} takes the invoice and {1} the date the vale was used.
        /// AnularFactura_TieneValeVendidoYaUsado has the same shape.
        /// </summary>
        public const string AnularFactura_TieneValeAutogeneradoYaUsado = "La factura {0} tiene un vale autogenerado que fue usado el {1}.";
        public const string AnularFactura_TieneValeVendidoYaUsado = "La factura {0} tiene un vale vendido que fue usado el {1}.";
        public const string Argument_EnumValue = "Valor no válido: {0}.";
        /// <summary>
        /// These three ArqueoCaja texts have no placeholders.
        /// </summary>
        public const string ArqueoCaja_AnteriorAHoy = "La fecha del arqueo no puede ser anterior a hoy.";
        public const string ArqueoCaja_CajaAlreadyAbierta = "La caja ya está abierta.";
        public const string ArqueoCaja_CajaAlreadyCerrada = "La caja ya está cerrada.";
        public const string CierreCaja_MovimientosRemesaDesc = "Remesa por cierre de caja";
        public const string CompensacionMedioPago_MontoNoCoincide = "La suma de los montos a compensar no coincide con el monto del medio de pago.";
        /// <summary>
        /// Takes two arguments in the order they appear.
        /// </summary>
        public const string Cotizacion_NoDefinida = "No hay cotización de {0} al {1}.";
        /// <summary>
        /// Takes four arguments, {0} to {3}, and the last is the existing document's ID.
        /// </summary>
        public const string DocumentoManual_ExisteSerieNumero = "Ya existe un documento {0} con serie {1} y número {2} (ID {3}).";
        /// <summary>
        /// Same text as Facade_POSFromAnotherSucursal. {0} is the POS and {1} the sucursal.
        /// </summary>
        public const string Facade_POSDeOtraSucursal = "El POS {0} no pertenece a la sucursal {1}.";
        public const string Facade_POSFromAnotherSucursal = "El POS {0} no pertenece a la sucursal {1}.";
        public const string Facade_POSInvalido = "El POS no es válido.";
        public const string Facade_SucursalInvalida = "La sucursal no es válida.";
        public const string Facade_UsuarioInvalido = "Usuario o contraseña incorrectos.";
        public const string FacturaSelecion_TipoContrDoc_TIpoFacturaSuspendida = "La factura está suspendida.";
        public const string FacturaSelecion_TipoContrDoc_TipoFacturaTemporal = "La factura aún no fue impresa.";
        public const string FacturacionRemitos_ClienteOEmpresaSinTerminoPagoDef = "Ni el cliente ni la empresa tienen un término de pago por defecto.";
        public const string Facturacion_PagosNoCubrenTotal = "Los pagos no cubren el total de la factura.";
        public const string Facturacion_TipoDocSinTipoDocGeneracionVale = "El tipo de documento {0} no tiene definido el tipo de documento de los vales que genera.";
        /// <summary>
        /// The placeholders are out of order in the text: {1} is the client and {0} the remito, so
        /// arguments go remito first, then client.
        /// </summary>
        public const string FacturarRemito_ClienteSuspendido = "El cliente {1} del remito {0} está suspendido.";
        public const string FacturarRemito_RemitoYaFacturado = "El remito {0} ya fue facturado.";
        public const string Impresion_TicketCambio_FacturaSuspendida = "No se puede imprimir el ticket de cambio de una factura suspendida.";
        public const string Impresion_TicketCambio_FacturaTemporal = "No se puede imprimir el ticket de cambio de una factura que no fue impresa.";
        /// <summary>
        /// This and the next message name their TICKET_CAMBIO parameter literally, as
        /// ParametrosCodes does, and take no arguments.
        /// </summary>
        public const string Impresion_TicketCambio_ParamFOOTER_NoDefinido = "No está definido el parámetro TICKET_CAMBIO_FOOTER.";
        public const string Impresion_TicketCambio_ParamHEADER_NoDefinido = "No está definido el parámetro TICKET_CAMBIO_HEADER.";
        /// <summary>
        /// Takes the user as {0}. The next message takes the user as {0} and the sucursal as {1}.
        /// </summary>
        public const string Login_UsuarioDeshabilitado = "El usuario {0} está deshabilitado.";
        public const string Login_UsuarioNoVendeEnSucursal = "El usuario {0} no puede vender en la sucursal {1}.";
        public const string MapeoImpresora_VoucherTCNoConfigurado = "No hay impresora configurada para los vouchers de tarjeta en este POS.";
        public const string MovimientoCaja_CajaCerrada = "La caja está cerrada.";
        /// <summary>
        /// Takes three arguments, {0} to {2}, and {1} is the sucursal.
        /// </summary>
        public const string Notificacion_ArqueoCajaConDiferencias = "Arqueo de {0} con diferencias en la sucursal {1}: {2}.";
        /// <summary>
        /// Plain text with no placeholders, like the other RollbackFactura messages.
        /// </summary>
        public const string RollBackFactura_SoloManualesONoImpresas = "Solo se pueden borrar facturas manuales o que no fueron impresas.";
        public const string RollbackFactura_BorrarFacturaDeOtraCaja = "No se puede borrar una factura de otra apertura de caja.";
        public const string RollbackFactura_ValeAutogeneradoUtilizado = "El vale autogenerado por la factura ya fue utilizado.";
        public const string RollbackFactura_ValeVendidoUtilizado = "El vale vendido en la factura ya fue utilizado.";
        /// <summary>
        /// Each Vale_ message takes one argument, except Vale_SucursalNoAutorizada, which takes
        /// none.
        /// </summary>
        public const string Vale_Cancelado = "El vale fue cancelado el {0}.";
        public const string Vale_NoExiste = "No existe el vale {0}.";
        public const string Vale_SucursalNoAutorizada = "El vale no puede recibirse en esta sucursal.";
        public const string Vale_Utilizado = "El vale ya fue utilizado el {0}.";
        public const string Vale_Vencido = "El vale venció el {0}.";
    }
}
