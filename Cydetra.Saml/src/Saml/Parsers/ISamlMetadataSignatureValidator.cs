namespace Cydetra.Saml.Parsers;

public interface ISamlMetadataSignatureValidator
{
    /// <summary>
    /// Throws when the metadata signature is invalid, or missing while one is required.
    /// </summary>
    Task Validate(string metadataXml, bool requireValidMetadataSignature);
}
