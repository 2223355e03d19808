/*
 * Compares SAML timestamps with the current UTC time from IDateTimeService, allowing a clock-skew
 * tolerance in seconds. Both methods log the comparison and convert the value to UTC first, so a
 * DateTime of Unspecified kind is treated as local time.
 */
using System;
using IdentityServer4.Saml.Services.Interfaces;
using Microsoft.Extensions.Logging;

namespace IdentityServer4.Saml.Services
{
    /// <inheritdoc />
    public class SamlTimeComparer : ISamlTimeComparer
    {
        private readonly IDateTimeService dateTimeService;
        private readonly ILogger<ISamlTimeComparer> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlTimeComparer"/> class.
        /// </summary>
        /// <param name="dateTimeService">The date time service.</param>
        /// <param name="logger">The logger.</param>
        public SamlTimeComparer(IDateTimeService dateTimeService, ILogger<ISamlTimeComparer> logger)
        {
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc />
        public bool IsPast(DateTime value, int tolerance = 10)
        {
            this.logger.LogInformation($"Checking if {value.ToUniversalTime():G} is less than curent time of {this.dateTimeService.GetCurrentUtcDateTime():G}. " +
                                       $"Allowing values {tolerance} seconds in the past to continue.");
            // With a tolerance of 10, a value 5 seconds ago gives 5s ≤ 10s and is not past, while
            // a value 15 seconds ago is past. Any future value gives a negative difference and is
            // never past.
            if (this.dateTimeService.GetCurrentUtcDateTime() - value.ToUniversalTime() <= TimeSpan.FromSeconds(tolerance))
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public bool IsFuture(DateTime value, int tolerance = 10)
        {
            this.logger.LogInformation($"Checking if {value.ToUniversalTime():G} is greater than curent time of {this.dateTimeService.GetCurrentUtcDateTime():G}. " +
                                       $"Allowing values {tolerance} seconds in the future to continue.");
            var diff = value.ToUniversalTime() - this.dateTimeService.GetCurrentUtcDateTime();
            // With a tolerance of 10, a value 12 seconds ahead is future, one 8 seconds ahead is
            // not, and a past value never is.
            if (TimeSpan.FromSeconds(tolerance) < diff)
            {
                return true;
            }

            return false;
        }
    }
}
