/*
 * Categories a BusinessException can carry in its Tipo property.
 */
namespace MileLio.Commons.Exceptions
{
    public enum ExceptionType
    {
        Error,
        NOTIFICATION,
        CONTROLLED,
        Critical_Error,
        Information,
        DBException,
        FORMATTED
    }
}
