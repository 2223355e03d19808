namespace Cydetra.Saml.EntityFramework.Options
{
    /// <summary>
    /// Options of the SAML artifact store. The console sets the defaults on its migration
    /// contexts; none of them is read yet.
    /// </summary>
    public class SamlArtifactStoreOptions
    {
    }
}
