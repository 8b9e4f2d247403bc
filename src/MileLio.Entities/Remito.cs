/*
 * A Documento extended with optional links to a Factura and a Pedido, bare keys for an origin
 * Deposito and a destination Sucursal, an EstadoRemito, a FechaEnvio and its RemitoLinea lines.
 */
using System;
using System.Collections.Generic;
using MileLio.Commons.Utils;

namespace MileLio.Entities
{
    public class Remito : Documento
    {
        public long? IDFactura { get; set; }
        public Factura Factura { get; set; }
        public long? IDPedido { get; set; }
        public Pedido Pedido { get; set; }
        public long? IDDepositoOrigen { get; set; }
        public long? IDSucursalDestino { get; set; }
        public EstadoRemito Estado { get; set; }
        public DateTime? FechaEnvio { get; set; }
        public string Descripcion { get; set; }
        public List<RemitoLinea> Lineas { get; set; } = new List<RemitoLinea>();
        /// <summary>
        /// Null unless the inherited Cliente is a ClienteMayorista.
        /// </summary>
        public ClienteMayorista ClienteMayorista => Cliente as ClienteMayorista;
    }
}
