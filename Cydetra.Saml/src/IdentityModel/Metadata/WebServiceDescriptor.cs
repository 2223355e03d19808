namespace Cydetra.IdentityModel.Metadata;

/// <summary>
/// Base of the web service role descriptors (application service and security token service).
/// </summary>
public abstract class WebServiceDescriptor : RoleDescriptor
{
}
