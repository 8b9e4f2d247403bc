/*
 * Settings for a credit validator. They cover whether and where to print the transaction, merchant
 * and tax text for the printout, the company, branch and register names, and a server address and
 * connection file path.
 */
namespace MileLio.Commons.CreditValidations
{
    public class CreditValidatorConfig
    {
        public bool ImrimirTransaccion { get; set; }
        public string NombreImpresora { get; set; }
        public string NombreComercio { get; set; }
        public string NroRegistroImpositivo { get; set; }
        public string DirTelImpresion { get; set; }
        public string Empresa { get; set; }
        public string Sucursal { get; set; }
        public string Caja { get; set; }
        public string DireccionIPServidorCentral { get; set; }
        public string RutaArchivoConexion { get; set; }
        /// <summary>
        /// Five separate boolean flags, each named after one transaction field in its suffix.
        /// </summary>
        public bool ModificarMonto { get; set; }
        public bool ModificarCuota { get; set; }
        public bool ModificarMoneda { get; set; }
        public bool ModificarPlan { get; set; }
        public bool ModificarOperacion { get; set; }
    }
}
