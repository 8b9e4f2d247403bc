/*
 * Turns any exception into one the business layer reports, returning it for the caller to throw.
 */
using System;
using MileLio.Commons.Exceptions;

namespace MileLio.Common.BL
{
    public static class BLExceptionHandler
    {
        /// <summary>
        /// BusinessException and ErrorDeProgramacionException pass through unchanged; anything else
        /// is wrapped, e.g. an InvalidOperationException with message X and a Factura as entidad
        /// becomes "InvalidOperationException: X [Factura]", while a string entidad is used as the
        /// label itself.
        /// </summary>
        public static Exception HandleException(Exception ex, object entidad = null)
        {
            if (ex is BusinessException || ex is ErrorDeProgramacionException)
                return ex;
            string origen = entidad == null ? "" : " [" + (entidad as string ?? entidad.GetType().Name) + "]";
            return new ErrorDeProgramacionException(ex.GetType().Name + ": " + ex.Message + origen, ex);
        }
    }
}
