namespace Cydetra.Saml.Configuration;

/// <summary>
/// Metadata settings of a service provider.
/// </summary>
public class ServiceProviderMetadataOptions : MetadataOptions
{
}
