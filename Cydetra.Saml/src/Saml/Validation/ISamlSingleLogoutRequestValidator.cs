using System.Collections.Specialized;
using System.Security.Claims;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Validates a LogoutRequest that a service provider sends to the identity provider.
/// </summary>
public interface ISamlSingleLogoutRequestValidator
{
    Task<SamlValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl, string rootUrl, string issuerUri, ClaimsPrincipal subject = null);
}

/// <summary>
/// Validates the LogoutResponse that a service provider sends back to the identity provider.
/// </summary>
public interface ISamlSingleLogoutIdpResponseValidator
{
    Task<SamlValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl, string rootUrl, string issuerUri);
}
