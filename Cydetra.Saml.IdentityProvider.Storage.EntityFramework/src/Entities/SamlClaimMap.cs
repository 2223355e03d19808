namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities
{
    /// <summary>
    /// One claim mapping of a service provider: OriginalClaimType is issued as NewClaimType.
    /// </summary>
    public class SamlClaimMap
    {
        public int Id { get; set; }

        public string OriginalClaimType { get; set; }

        public string NewClaimType { get; set; }

        public ServiceProvider ServiceProvider { get; set; }
    }
}
