using Cydetra.IdentityModel.Metadata;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Builds the LogoutRequest that the identity provider sends to a service provider for a subject.
/// </summary>
public interface ISamlSloRequestGenerator
{
    Task<GeneratedRedirectMessage> CreateRedirectBindingRequest(EntityId issuer, Uri destination, string subject);

    Task<GeneratedPostMessage> CreatePostBindingRequest(EntityId issuer, Uri destination, string subject);

    Task<GeneratedSoapMessage> CreateSoapBindingRequest(EntityId issuer, Uri destination, string subject);
}
