namespace Cydetra.Saml.Configuration;

/// <summary>
/// The organization published in generated metadata.
/// </summary>
public class OrganizationDetails
{
    public string Name { get; set; }

    public string DisplayName { get; set; }

    public Uri Url { get; set; }
}
