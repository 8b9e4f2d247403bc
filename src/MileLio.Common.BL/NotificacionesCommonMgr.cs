/*
 * Creates a notification when an opening or closing cash count ends with a difference.
 */
using System;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class NotificacionesCommonMgr : BLManager
    {
        public NotificacionesCommonMgr(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
            : base(context, usuario, empresa, sucursal)
        {
        }

        /// <summary>
        /// Returns null for a zero difference or for any other count type. The notification is only
        /// attached to the shared Context with ApplyChanges and nothing here saves it, so it is
        /// stored when that context is saved.
        /// </summary>
        public Notificacion CreateNotificacionAperturaCierreCajaConDiferencias(ArqueoCaja arqueo)
        {
            if (arqueo.MontoDiferencia == 0 || (arqueo.TipoArqueo != TipoArqueo.Apertura && arqueo.TipoArqueo != TipoArqueo.Cierre))
                return null;
            var notificacion = new Notificacion
            {
                Fecha = DateTime.Now,
                IDSucursal = Sucursal.IDSucursal,
                IDUsuario = CallerUser.IDUsuario,
                Mensaje = string.Format(Messages.Notificacion_ArqueoCajaConDiferencias, arqueo.TipoArqueo, Sucursal.Nombre, arqueo.MontoDiferencia)
            };
            Context.ApplyChanges(notificacion);
            return notificacion;
        }
    }
}
