namespace Cydetra.Saml.Configuration;

/// <summary>
/// Settings for generated metadata documents. CacheDuration uses the xs:duration format and
/// ValidUntilInterval is in seconds from generation.
/// </summary>
public class MetadataOptions
{
    public string CacheDuration { get; set; }

    public int? ValidUntilInterval { get; set; }

    public string Version { get; set; }

    public OrganizationDetails OrganizationDetails { get; set; }

    public List<Contact> ContactDetails { get; set; }
}
