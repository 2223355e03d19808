/*
 * Decides whether a timestamp lies outside the current UTC time by more than a tolerance in
 * seconds, using IDateTimeService as the clock. Both checks convert the value with ToUniversalTime
 * and log the comparison before making it.
 */
using Microsoft.Extensions.Logging;

namespace Cydetra.Saml.Services;

/// <inheritdoc />
public class SamlTimeComparer : ISamlTimeComparer
{
    private readonly IDateTimeService dateTimeService;
    private readonly ILogger<ISamlTimeComparer> logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="SamlTimeComparer"/> class.
    /// </summary>
    /// <param name="dateTimeService">The <see cref="IDateTimeService" />.</param>
    /// <param name="logger">The <see cref="ILogger{ISamlTimeComparer}" />.</param>
    public SamlTimeComparer(IDateTimeService dateTimeService, ILogger<ISamlTimeComparer> logger)
    {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public bool IsPast(DateTime value, int tolerance = 10)
    {
        this.logger.LogInformation($"Checking if {value.ToUniversalTime():G} is less than current time of {this.dateTimeService.GetCurrentUtcDateTime():G}. " +
                              $"Allowing values {tolerance} seconds in the past to continue.");

        var toleranceInitialised = TimeSpan.FromSeconds(tolerance);
        // With a 10 second tolerance, a value 15 seconds ago gives a 15 second difference and
        // returns true, while one 5 seconds ago returns false; a difference of exactly 10 also
        // returns false.
        var timeDifference = this.dateTimeService.GetCurrentUtcDateTime() - value.ToUniversalTime();

        if (timeDifference <= toleranceInitialised)
        {
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    public bool IsFuture(DateTime value, int tolerance = 10)
    {
        this.logger.LogInformation($"Checking if {value.ToUniversalTime():G} is greater than current time of {this.dateTimeService.GetCurrentUtcDateTime():G}. " +
                              $"Allowing values {tolerance} seconds in the future to continue.");

        var toleranceInitialised = TimeSpan.FromSeconds(tolerance);
        // With a 10 second tolerance, a value 12 seconds ahead returns true, and one 10 seconds
        // ahead returns false because the comparison is strict.
        var timeDifference = value.ToUniversalTime() - this.dateTimeService.GetCurrentUtcDateTime();

        if (timeDifference > toleranceInitialised)
        {
            return true;
        }

        return false;
    }
}
