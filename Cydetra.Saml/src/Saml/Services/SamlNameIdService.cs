using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace Cydetra.Saml.Services;

/// <summary>
/// Reads the signed-in user's name identifier from the session of a sign-in scheme.
/// </summary>
public class SamlNameIdService : ISamlNameIdService
{
    private readonly IHttpContextAccessor httpContextAccessor;

    public SamlNameIdService(IHttpContextAccessor httpContextAccessor)
    {
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
    }

    /// <summary>
    /// The value of the name identifier claim of the scheme's session (the current user when no
    /// scheme is named); null when nobody is signed in or the claim is missing.
    /// </summary>
    public async Task<Saml2NameIdentifier> GetCurrentUser(string scheme, string nameIdClaimType)
    {
        var context = httpContextAccessor.HttpContext ?? throw new InvalidOperationException("HttpContext unavailable.");
        var user = string.IsNullOrWhiteSpace(scheme)
            ? context.User
            : (await context.AuthenticateAsync(scheme)).Principal;

        var value = user?.Identity?.IsAuthenticated == true ? user.FindFirst(nameIdClaimType)?.Value : null;
        return value == null ? null : new Saml2NameIdentifier(value);
    }

    /// <summary>
    /// The requested name identifier names the current user when it equals the user's one
    /// (ordinal, as SAML identifiers are case sensitive).
    /// </summary>
    public bool IsCurrentUser(string currentNameId, string requestedNameId, IList<Claim> claims, string requestedNameIdFormat) =>
        !string.IsNullOrEmpty(currentNameId) && string.Equals(currentNameId, requestedNameId, StringComparison.Ordinal);
}
