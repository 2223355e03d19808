using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata;

/// <summary>
/// A SAML contact person of a given contact type.
/// </summary>
public class ContactPerson
{
	/// <summary>
	/// Set to the enum default when the parameterless constructor is used.
	/// </summary>
	public ContactType Type { get; set; }

	public string? Company { get; set; }
	public string? GivenName { get; set; }
	public string? Surname { get; set; }
	/// <summary>
	/// Read-only and never null, so callers add to it instead of replacing it.
	/// </summary>
	public ICollection<string> EmailAddresses { get; } = new Collection<string>();
	public ICollection<string> TelephoneNumbers { get; } = new Collection<string>();

	public ContactPerson()
	{
	}

	public ContactPerson(ContactType type)
	{
		Type = type;
	}
}
