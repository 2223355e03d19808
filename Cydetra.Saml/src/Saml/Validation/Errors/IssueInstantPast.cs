namespace Cydetra.Saml.Validation.Errors;

public class IssueInstantPast : SamlMessageValidationError
{
    /// <summary>
    /// The trust length prints as a TimeSpan, so five minutes shows as 00:05:00, while the
    /// tolerance stays in seconds.
    /// </summary>
    public IssueInstantPast(Type validator, string serviceProviderEntityId, DateTimeOffset currentTime, int timeComparisonTolerance, TimeSpan messageTrustLength, DateTimeOffset issueInstant)
        : base(validator, serviceProviderEntityId, nameof(IssueInstantPast), $"SAML message IssueInstant {issueInstant:O} is too old. Current time: {currentTime:O}, tolerance: {timeComparisonTolerance}s, trust length: {messageTrustLength}")
    {
    }
}
