/*
 * Pairs a document series string with its long number.
 */
namespace MileLio.Common.BL
{
    public class SerieNumero
    {
        public string Serie { get; set; }
        public long Numero { get; set; }
    }
}
