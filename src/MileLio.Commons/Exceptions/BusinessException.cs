/*
 * Exception that carries an ExceptionType in Tipo. The one-argument constructor chains to the
 * two-argument one with ExceptionType.Error.
 */
using System;

namespace MileLio.Commons.Exceptions
{
    public class BusinessException : Exception
    {
        public BusinessException(string message)
            : this(message, ExceptionType.Error)
        {
        }
        public BusinessException(string message, ExceptionType tipo)
            : base(message)
        {
            Tipo = tipo;
        }
        public ExceptionType Tipo { get; }
    }
}
