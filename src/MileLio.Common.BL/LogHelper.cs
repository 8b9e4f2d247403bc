/*
 * Records a login as a LogIngreso with the current time, on its own context that is saved and
 * disposed at once, apart from any caller's context.
 */
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public static class LogHelper
    {
        public static void LogLogin(long idUsuario, string nombreUsuario)
        {
            using (var ctx = new MileLioEntities())
            {
                ctx.ApplyChanges(new LogIngreso { IDUsuario = idUsuario, NombreUsuario = nombreUsuario, FechaHora = CommonFacade.FechaActual() });
                ctx.SaveChanges();
            }
        }
    }
}
