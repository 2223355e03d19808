using Cydetra.AspNetCore.Authentication.Saml2p;

namespace Cydetra.Saml.Parsers;

/// <summary>
/// Builds identity provider options from metadata, optionally requiring a valid signature.
/// </summary>
public interface ISamlMetadataParser
{
    Task<IdpOptions> Parse(string metadataXml, bool requireValidMetadataSignature);
}
