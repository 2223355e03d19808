/*
 * Exposes the current UTC time through an interface instead of a static clock.
 */
using System;

namespace GalviZa.Manager.UI.Duende.License;

internal interface ISystemClock
{
    DateTimeOffset UtcNow { get; }
}
