/*
 * Direct Exception subclass rather than a BusinessException, so it has no Tipo. It can wrap an
 * inner exception.
 */
using System;

namespace MileLio.Commons.Exceptions
{
    public class ErrorDeProgramacionException : Exception
    {
        public ErrorDeProgramacionException(string message)
            : base(message)
        {
        }
        public ErrorDeProgramacionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
