/*
 * Validates an SSO response at the service provider. It takes the message parameters, binding, raw
 * URL, own entity ID and the expected identity provider, with the user optional.
 */
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Validation.Models;
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Validation.Interfaces
{
    public interface ISaml2SingleSignOnResponseValidator
    {
        Task<SamlValidationResult> ValidateAsync(
            NameValueCollection parameters,
            string bindingType,
            string rawUrl,
            string entityId,
            IdentityProvider identityProvider,
            ClaimsPrincipal subject = null);
    }
}
