/*
 * Turns an identity provider metadata XML string into IdpOptions.
 */
using Cydetra.AspNetCore.Authentication.Saml2p;

namespace IdentityServer4.Saml.Parsers.Interfaces
{
    public interface ISamlMetadataParser
    {
        IdpOptions Parse(string metadataXml);
    }
}
