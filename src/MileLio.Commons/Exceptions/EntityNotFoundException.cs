/*
 * BusinessException of type NOTIFICATION whose message fills ExceptionsMsgs.EntityNotFound with
 * the entity type's simple Name and the ID.
 */
using System;
using MileLio.Commons.Properties;

namespace MileLio.Commons.Exceptions
{
    public class EntityNotFoundException : BusinessException
    {
        public EntityNotFoundException(Type tipoEntidad, long id)
            : base(string.Format(ExceptionsMsgs.EntityNotFound, tipoEntidad.Name, id), ExceptionType.NOTIFICATION)
        {
        }
    }
}
