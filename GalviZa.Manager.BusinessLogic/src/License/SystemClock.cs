/*
 * Supplies the current UTC time, cut to whole seconds.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.License;

internal class SystemClock : ISystemClock
{
    /// <summary>
    /// Integer division drops the fraction, so 12:00:05.7 becomes 12:00:05.
    /// </summary>
    public DateTimeOffset UtcNow => 
        new DateTime((DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond) * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
}
