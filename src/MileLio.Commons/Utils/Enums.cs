/*
 * Shared enumerations: payment types, cash count kinds and value kinds, invoice and document
 * types, audit state, sign, gadget and facade kinds, and remito state.
 */
namespace MileLio.Commons.Utils
{
    /// <summary>
    /// The values are given explicitly, from 0 to 6, so each member keeps its integer if members
    /// are reordered.
    /// </summary>
    public enum TipoMPago
    {
        TarjetaFidelizacion = 0,
        Efectivo = 1,
        TarjetaCredito = 2,
        Vale = 3,
        Cheque = 4,
        ChequeTerceros = 5,
        External = 6
    }
    public enum TipoArqueo
    {
        PreApertura,
        Apertura,
        PreCierre,
        Cierre,
        Remesa
    }
    public enum TipoValorArqueo
    {
        MedioPago,
        ValeFaltante,
        ValeSobrante
    }
    public enum TipoFactura
    {
        Retail,
        Mayorista,
        VENTA
    }
    public enum EstadoAuditoria
    {
        SIN_DIFERENCIAS,
        ENVIADO_A_AUDITAR,
        AUDITADO
    }
    /// <summary>
    /// The values are +1 and -1, so a Signo can be cast to int and multiplied by an amount.
    /// </summary>
    public enum Signo
    {
        Suma = 1,
        Resta = -1
    }
    public enum TipoDoc
    {
        Factura,
        Devolucion,
        Vale
    }
    public enum GadgetType
    {
        BRANCH
    }
    public enum FacadeType
    {
        BRANCH
    }
    public enum EstadoRemito
    {
        Pendiente,
        Enviado,
        Recibido
    }
}
