namespace Cydetra.Saml.Validation.Errors;

public class InvalidAssertionConsumerEndpoint : SamlMessageValidationError
{
    /// <summary>
    /// The order is received, then expected; swapping the arguments inverts the message.
    /// </summary>
    public InvalidAssertionConsumerEndpoint(Type validator, string serviceProviderEntityId, string destination, string expectedDestination)
        : base(validator, serviceProviderEntityId, nameof(InvalidAssertionConsumerEndpoint), $"SAML response has invalid Destination '{destination}'. Expected: '{expectedDestination}'")
    {
    }
}
