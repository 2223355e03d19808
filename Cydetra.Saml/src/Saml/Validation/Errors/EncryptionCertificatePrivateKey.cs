namespace Cydetra.Saml.Validation.Errors;

public class EncryptionCertificatePrivateKey : SamlMessageValidationError
{
    /// <summary>
    /// The certificate is present, but decrypting also needs its private key.
    /// </summary>
    public EncryptionCertificatePrivateKey(Type validator, string serviceProviderEntityId)
        : base(validator, serviceProviderEntityId, nameof(EncryptionCertificatePrivateKey), "Received encrypted assertion, but service provider is not configured with private key to decrypt.")
    {
    }
}
