using Microsoft.IdentityModel.Protocols;
using Cydetra.Saml.Parsers;

namespace Cydetra.AspNetCore.Authentication.Saml2p;

/// <summary>
/// Loads the identity provider's metadata document and parses it into IdpOptions, for the
/// configuration manager that refreshes them.
/// </summary>
public class IdpOptionsRetriever : IConfigurationRetriever<IdpOptions>
{
    private readonly ISamlMetadataParser metadataParser;
    private readonly bool requireValidMetadataSignature;

    public IdpOptionsRetriever(ISamlMetadataParser metadataParser, bool requireValidMetadataSignature)
    {
        this.metadataParser = metadataParser ?? throw new ArgumentNullException(nameof(metadataParser));
        this.requireValidMetadataSignature = requireValidMetadataSignature;
    }

    public async Task<IdpOptions> GetConfigurationAsync(string address, IDocumentRetriever retriever, CancellationToken cancel)
    {
        var metadataXml = await retriever.GetDocumentAsync(address, cancel);
        return await metadataParser.Parse(metadataXml, requireValidMetadataSignature);
    }
}
