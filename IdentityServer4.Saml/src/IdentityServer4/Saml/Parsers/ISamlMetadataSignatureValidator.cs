/*
 * Checks the signature of a metadata XML string. It returns nothing, so a failure can only be
 * reported through an exception or a side effect.
 */
namespace IdentityServer4.Saml.Parsers
{
    public interface ISamlMetadataSignatureValidator
    {
        void Validate(string metadataXml);
    }
}
