namespace IdentityServer4.Saml.EntityFramework.Entities
{
    /// <summary>
    /// A signing certificate
    /// </summary>
    public class SigningCertificate
    {
        /// <summary>
        /// Gets / sets the Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets / sets the certificate
        /// </summary>
        public byte[] Certificate { get; set; }

        /// <summary>
        /// Gets / sets the sp that the certificate applies to
        /// </summary>
        public ServiceProvider ServiceProvider { get; set; }
    }
}
