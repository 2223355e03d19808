namespace Cydetra.Saml.Validation.Errors;

public class IssueInstantFuture : SamlMessageValidationError
{
    /// <summary>
    /// Tolerance is whole seconds, printed with an s suffix, so 60 shows as "60s".
    /// </summary>
    public IssueInstantFuture(Type validator, string serviceProviderEntityId, DateTimeOffset currentTime, int timeComparisonTolerance, DateTimeOffset issueInstant)
        : base(validator, serviceProviderEntityId, nameof(IssueInstantFuture), $"SAML message IssueInstant {issueInstant:O} is in the future. Current time: {currentTime:O}, tolerance: {timeComparisonTolerance}s")
    {
    }
}
