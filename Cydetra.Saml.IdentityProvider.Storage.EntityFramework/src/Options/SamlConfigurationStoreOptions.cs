namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Options
{
    /// <summary>
    /// Options of the SAML configuration store. The console sets the defaults on its migration
    /// contexts; none of them is read yet.
    /// </summary>
    public class SamlConfigurationStoreOptions
    {
    }
}
