namespace Cydetra.Saml.Services;

/// <summary>
/// Encodes SAML messages for the redirect, POST and SOAP bindings.
/// </summary>
public interface ISamlBindingService
{
    Task<string> CreateRedirectBindingQueryString(RedirectBindingRequest request);

    Task<string> CreateRedirectBindingQueryString(SamlArtifactRedirectBindingRequest request);

    Task<string> CreatePostBindingHtml(PostBindingRequest request);

    Task<string> CreatePostBindingHtml(SamlArtifactPostBindingRequest request);

    Task<string> CreateSoapBindingPayload(SoapBindingRequest request);
}
