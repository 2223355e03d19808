using System;
using IdentityServer4.Saml.Services.Interfaces;
using Microsoft.AspNetCore.Authentication;

namespace IdentityServer4.Saml.Services
{
    /// <inheritdoc />
    public class SystemClockDateTimeService : IDateTimeService
    {
        private readonly ISystemClock systemClock;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemClockDateTimeService"/> class.
        /// </summary>
        /// <param name="systemClock">The system clock.</param>
        public SystemClockDateTimeService(ISystemClock systemClock)
        {
            this.systemClock = systemClock;
        }

        /// <inheritdoc />
        public DateTime GetCurrentUtcDateTime()
        {
            // UtcDateTime gives a DateTime of kind Utc, so ToUniversalTime in the comparer does
            // not shift it again.
            return systemClock.UtcNow.UtcDateTime;
        }
    }
}
