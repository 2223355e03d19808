/*
 * Reads authentication-method (amr) claims from an identity, matching either the JWT claim type or
 * the longer URI form.
 */
#nullable enable warnings
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.Claims;
using IdentityModel;

namespace GalviZa.Manager.BusinessLogic.Extensions;

/// <summary>
/// IIdentity Extension Methods
/// </summary>
internal static class IIdentityExtensions
{
    internal static string GetAuthenticationMethod(this IIdentity identity)
    {
        // Only the first matching claim's value is returned. A non-ClaimsIdentity, or an identity
        // with no such claim, ends in the exception below.
        var claim = (identity as ClaimsIdentity)?.FindFirst(c => c.Type is JwtClaimTypes.AuthenticationMethod or "http://schemas.microsoft.com/claims/authnmethodsreferences");

        if (claim != null)
        {
            return claim.Value;
        }
        throw new InvalidOperationException("amr claim is missing");
    }

    internal static IEnumerable<Claim> GetAuthenticationMethods(this IIdentity identity)
    {
        // Returns null rather than an empty sequence when the identity is not a ClaimsIdentity, so
        // callers must check for null.
        return (identity as ClaimsIdentity)?.FindAll(c => c.Type is JwtClaimTypes.AuthenticationMethod or "http://schemas.microsoft.com/claims/authnmethodsreferences");
    }
}
