namespace Cydetra.DynamicAuthenticationProviders.License;

/// <summary>
/// The licence read by ILicenseHandler. No handler is implemented here and no licence key exists,
/// so no licence is ever read.
/// </summary>
public class LicenseData
{
}
