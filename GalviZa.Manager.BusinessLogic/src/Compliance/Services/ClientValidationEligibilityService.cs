namespace GalviZa.Manager.BusinessLogic.Compliance.Services;

/// <summary>
/// Result of an eligibility check indicating whether a client should be validated.
/// </summary>
/// <param name="IsEligible">True if the client should proceed to compliance checking.</param>
/// <param name="ExclusionReason">When <see cref="IsEligible"/> is false, the reason the client was excluded.</param>
public record ClientValidationEligibility(bool IsEligible, string? ExclusionReason);

/// <summary>
/// Checks whether a client is eligible for compliance validation.
/// </summary>
public interface IClientValidationEligibilityService
{
    /// <summary>
    /// Checks whether a client with the given attributes is eligible for compliance validation.
    /// </summary>
    /// <param name="isHidden">Whether the client is hidden from the standard client list.</param>
    /// <param name="isReserved">Whether the client is reserved.</param>
    Task<ClientValidationEligibility> CheckEligibilityAsync(bool isHidden, bool isReserved);
}

/// <inheritdoc/>
public class ClientValidationEligibilityService : IClientValidationEligibilityService
{
    /// <inheritdoc/>
    public Task<ClientValidationEligibility> CheckEligibilityAsync(bool isHidden, bool isReserved)
    {
        // Hidden is checked before reserved, so a client that is both gets the hidden reason; only
        // one reason is ever returned.
        if (isHidden)
            return Task.FromResult(new ClientValidationEligibility(false, "Client is hidden and excluded from compliance validation."));

        if (isReserved)
            return Task.FromResult(new ClientValidationEligibility(false, "Client is reserved and excluded from compliance validation."));

        // ExclusionReason is null only on the eligible path.
        return Task.FromResult(new ClientValidationEligibility(true, null));
    }
}
