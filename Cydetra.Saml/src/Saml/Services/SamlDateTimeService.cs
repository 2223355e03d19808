/*
 * Supplies the current time as a UTC DateTimeOffset read from the system clock.
 */
using System;

namespace Cydetra.Saml.Services
{
    /// <inheritdoc />
    public class SamlDateTimeService : IDateTimeService
    {
        public DateTimeOffset GetCurrentUtcDateTime()
        {
            return DateTimeOffset.UtcNow;
        }
    }
}
