/*
 * Validates an incoming SSO authentication request from its parameters, binding type, raw and base
 * URLs and issuer URI, with the current user optional.
 */
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;
using IdentityServer4.Saml.Validation.Models;

namespace IdentityServer4.Saml.Validation.Interfaces
{
    public interface ISaml2SingleSignOnRequestValidator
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
