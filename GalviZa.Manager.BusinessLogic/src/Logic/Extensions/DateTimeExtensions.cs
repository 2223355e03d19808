/*
 * Rebuilds a DateTime with the same calendar date and with Kind set to Utc, without converting the
 * clock value; ticks below one millisecond are always dropped.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Extensions
{
    /// <summary>
    /// Extension<see cref="DateTime"/>s.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static DateTime StripLocal(this DateTime date, bool? maxTime = default)
        {
            var hour = date.Hour;
            var minute = date.Minute;
            var second = date.Second;
            var millisecond = date.Millisecond;

            // A value forces the time to an end of the day: true turns 14:30:05.250 into
            // 23:59:59.999, and false turns it into 00:00:00.000. Null keeps the time.
            if (maxTime != null)
            {
                hour = maxTime.Value ? 23 : 0;
                minute = maxTime.Value ? 59 : 0;
                second = maxTime.Value ? 59 : 0;
                millisecond = maxTime.Value ? 999 : 0;
            }

            return new DateTime(date.Year, date.Month, date.Day, hour, minute, second, millisecond, DateTimeKind.Utc);
        }
    }
}
