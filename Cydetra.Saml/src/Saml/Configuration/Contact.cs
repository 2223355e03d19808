using Cydetra.IdentityModel.Metadata;

namespace Cydetra.Saml.Configuration;

/// <summary>
/// A contact person published in generated metadata.
/// </summary>
public class Contact
{
    public List<string> EmailAddresses { get; set; } = new List<string>();

    public string GivenName { get; set; }

    public List<string> TelephoneNumbers { get; set; } = new List<string>();

    public string Surname { get; set; }

    public string Company { get; set; }

    public ContactType Type { get; set; }
}
