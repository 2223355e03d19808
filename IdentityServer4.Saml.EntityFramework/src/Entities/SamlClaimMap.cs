namespace IdentityServer4.Saml.EntityFramework.Entities
{
    /// <summary>
    /// Holds on Saml2 ClaimsMap
    /// </summary>
    public class SamlClaimMap
    {
        /// <summary>
        /// Gets / sets the Id
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// Gets / sets the claim type coming from the identity provider
        /// </summary>
        public string OriginalClaimType { get; set; }

        /// <summary>
        /// Gets / sets the claim type the original claim type is mapped to
        /// </summary>
        public string NewClaimType { get; set; }

        /// <summary>
        /// Gets / sets the service provider for these Saml2 claims map
        /// </summary>
        public ServiceProvider ServiceProvider { get; set; }
    }
}
