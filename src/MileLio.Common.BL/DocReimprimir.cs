/*
 * Row for a document that can be reprinted: id, name, date and whether it was printed.
 */
using System;

namespace MileLio.Common.BL
{
    public class DocReimprimir
    {
        public long ID { get; set; }
        public string Nombre { get; set; }
        public DateTime FechaDocumento { get; set; }
        public bool Impreso { get; set; }
    }
}
