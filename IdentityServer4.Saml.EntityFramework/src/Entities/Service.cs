namespace IdentityServer4.Saml.EntityFramework.Entities
{
    /// <summary>
    /// Base class for SAML2 services
    /// </summary>
    public abstract class Service
    {
        /// <summary>
        /// Gets / sets the Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets / sets the service to invoke - for example, Post
        /// </summary>
        public string Binding { get; set; }

        /// <summary>
        /// Gets / sets the url - this could be an absolute url or relative path
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Gets / sets the preference - e.g. SSOService at index = 1 is a secondary (back-up) SSO service that will not be returned by default
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets / sets a value indicating whether default - is used when no service was requested by the service provider
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets / sets the service provider the service applies to
        /// </summary>
        public ServiceProvider ServiceProvider { get; set; }
    }
}
