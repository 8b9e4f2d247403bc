/*
 * Day bounds. The floor drops the time of day, and the ceiling gives the last tick of the same
 * day, so 14:30 maps to 00:00 and to 23:59:59.9999999.
 */
using System;

namespace MileLio.Commons.Utils
{
    public static class DateTimeUtil
    {
        public static DateTime GetDateFloor(DateTime fecha)
        {
            return fecha.Date;
        }
        public static DateTime GetDateCeiling(DateTime fecha)
        {
            return fecha.Date.AddDays(1).AddTicks(-1);
        }
    }
}
