using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Parsers;

/// <summary>
/// Parses the SOAP artifact response that carries a SAML response.
/// </summary>
public class SamlArtifactResponseWrapperParser : SamlResponseParser
{
    public SamlArtifactResponseWrapperParser(ISamlDecryptionService decryptionService, SamlSpOptions options)
        : base(decryptionService, options)
    {
    }

    protected override SamlResponse CreateResponse(string xml) => new SamlArtifactResponseWrapper(xml);
}
