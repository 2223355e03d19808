using System.Security.Claims;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Services;

/// <summary>
/// The claims that go into an assertion for a service provider.
/// </summary>
public interface ISamlClaimsService
{
    /// <summary>
    /// The host's claims for the subject, renamed through the claims mapping. Without a mapping
    /// every claim goes as it is; with one, claims it does not name are left out.
    /// </summary>
    Task<IList<Claim>> GetClaims(ClaimsPrincipal subject, SamlClient client, IDictionary<string, string> claimsMapping);
}

/// <summary>
/// Maps the host's issued claims to the service provider's attribute names.
/// </summary>
public abstract class SamlBaseClaimsService : ISamlClaimsService
{
    private readonly ILogger<ISamlClaimsService> logger;

    protected SamlBaseClaimsService(ILogger<ISamlClaimsService> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>The claims the host issues for the subject and client.</summary>
    protected abstract Task<IList<Claim>> GetIssuedClaims(ClaimsPrincipal subject, SamlClient client);

    public virtual async Task<IList<Claim>> GetClaims(ClaimsPrincipal subject, SamlClient client, IDictionary<string, string> claimsMapping)
    {
        ArgumentNullException.ThrowIfNull(subject);
        ArgumentNullException.ThrowIfNull(client);

        var claims = await GetIssuedClaims(subject, client) ?? new List<Claim>();
        if (claimsMapping == null || claimsMapping.Count == 0)
        {
            return claims;
        }

        var mapped = new List<Claim>();
        foreach (var claim in claims)
        {
            if (claimsMapping.TryGetValue(claim.Type, out var samlType))
            {
                mapped.Add(new Claim(samlType, claim.Value, claim.ValueType));
            }
            else
            {
                logger.LogInformation("No explicit claim type mapping for {claimType} configured. Skipping.", claim.Type);
            }
        }

        return mapped;
    }
}
