namespace Cydetra.Saml.Services;

public interface IDateTimeService
{
    /// <summary>
    /// The current time in UTC; behind an interface so a fixed clock can stand in.
    /// </summary>
    DateTimeOffset GetCurrentUtcDateTime();
}
