/*
 * Gives the current UTC time truncated to whole seconds, using integer division of the tick count.
 */
using System;

namespace GalviZa.Manager.UI.License;

internal class SystemClock : ISystemClock
{
    public DateTimeOffset UtcNow
    {
        get
        {
            var truncatedToSeconds = new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            return new DateTimeOffset(truncatedToSeconds);
        }
    }
}
