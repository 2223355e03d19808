namespace Cydetra.Saml.Validation.Errors;

public class SignatureAlgorithmMissing : SignatureValidatorError
{
    /// <summary>
    /// Relates to the SigAlg parameter that the factory copies into SignatureAlgorithm.
    /// </summary>
    public SignatureAlgorithmMissing(Type validator, string serviceProviderEntityId)
        : base(validator, serviceProviderEntityId, nameof(SignatureAlgorithmMissing), "SAML message signature algorithm is missing.")
    {
    }
}
