using Microsoft.IdentityModel.Tokens.Saml2;

namespace Cydetra.Saml.Validation.Errors;

public class AssertionAudienceInvalid : SamlMessageValidationError
{
    /// <summary>
    /// Audiences from all restrictions are flattened into one comma-separated list; with none at
    /// all the list shows as empty quotes.
    /// </summary>
    public AssertionAudienceInvalid(Type validator, string serviceProviderEntityId, ICollection<Saml2AudienceRestriction> audienceRestrictions)
        : base(validator, serviceProviderEntityId, nameof(AssertionAudienceInvalid), $"SAML assertion audience does not include the service provider. Audiences: '{string.Join(", ", audienceRestrictions.SelectMany(x => x.Audiences))}'")
    {
    }
}
