namespace Cydetra.Saml.Validation.Errors;

public class EncryptedAssertionsMissingCertificate : SamlMessageValidationError
{
    /// <summary>
    /// No certificate at all; a certificate that lacks its private key is
    /// EncryptionCertificatePrivateKey.
    /// </summary>
    public EncryptedAssertionsMissingCertificate(Type validator, string serviceProviderEntityId)
        : base(validator, serviceProviderEntityId, nameof(EncryptedAssertionsMissingCertificate), "Received encrypted assertion, but service provider is not configured with encryption certificate.")
    {
    }
}
