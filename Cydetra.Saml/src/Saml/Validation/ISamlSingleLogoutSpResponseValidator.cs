using System.Collections.Specialized;
using System.Security.Claims;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

public interface ISamlSingleLogoutSpResponseValidator
{
    /// <summary>
    /// Same inputs as the request validator, applied to a LogoutResponse.
    /// </summary>
    Task<SamlValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl, string rootUrl, string issuerUri, IdentityProvider identityProvider, ClaimsPrincipal subject = null);
}
