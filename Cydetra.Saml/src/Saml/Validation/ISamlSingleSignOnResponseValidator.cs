using System.Collections.Specialized;
using System.Security.Claims;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

public interface ISamlSingleSignOnResponseValidator
{
    /// <summary>
    /// Takes entityId in place of the rootUrl and issuerUri that the logout validators take.
    /// </summary>
    Task<SamlValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl, string entityId, IdentityProvider identityProvider, ClaimsPrincipal subject = null);
}
