using System.Security.Claims;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace Cydetra.Saml.Services;

/// <summary>
/// Finds the name identifier of the signed-in user and compares it with one named in a message.
/// </summary>
public interface ISamlNameIdService
{
    Task<Saml2NameIdentifier> GetCurrentUser(string scheme, string nameIdClaimType);

    bool IsCurrentUser(string currentNameId, string requestedNameId, IList<Claim> claims, string requestedNameIdFormat);
}
