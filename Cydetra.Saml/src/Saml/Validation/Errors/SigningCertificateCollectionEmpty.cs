namespace Cydetra.Saml.Validation.Errors;

public class SigningCertificateCollectionEmpty : SignatureValidatorError
{
    /// <summary>
    /// With no key to check against, the signature cannot be judged either way.
    /// </summary>
    public SigningCertificateCollectionEmpty(Type validator, string serviceProviderEntityId)
        : base(validator, serviceProviderEntityId, nameof(SigningCertificateCollectionEmpty), "No identity provider signing certificates are configured to validate the signature.")
    {
    }
}
