/*
 * Validates a logout response received by the service provider. Besides the usual message and URL
 * inputs, it takes the identity provider the response should come from, with the user optional.
 */
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Validation.Models;
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Validation.Interfaces
{
    public interface ISaml2SingleLogoutSPResponseValidator
    {
        Task<SamlValidationResult> ValidateAsync(
            NameValueCollection parameters,
            string bindingType,
            string rawUrl,
            string baseUrl,
            string issuerUri,
            IdentityProvider identityProvider,
            ClaimsPrincipal subject = null);
    }
}
