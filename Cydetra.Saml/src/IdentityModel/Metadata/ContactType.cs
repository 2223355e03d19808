namespace Cydetra.IdentityModel.Metadata;

/// <summary>
/// The contactType values of a SAML metadata ContactPerson.
/// </summary>
public enum ContactType
{
    Unspecified,
    Technical,
    Support,
    Administrative,
    Billing,
    Other
}
