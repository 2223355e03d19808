/*
 * Validates a logout response sent to the identity provider. It takes the message parameters, the
 * binding type, the raw and base URLs, the issuer URI and an optional current user.
 */
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;
using IdentityServer4.Saml.Validation.Models;

namespace IdentityServer4.Saml.Validation.Interfaces
{
    public interface ISaml2SingleLogoutIdPResponseValidator
    {
        Task<SamlValidationResult> ValidateAsync(
            NameValueCollection parameters,
            string bindingType,
            string rawUrl,
            string baseUrl,
            string issuerUri,
            ClaimsPrincipal subject = null);
    }
}
