namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities
{
    public class SigningCertificate
    {
        public int Id { get; set; }

        /// <summary>
        /// Raw certificate bytes, without a private key.
        /// </summary>
        public byte[] Certificate { get; set; }

        public ServiceProvider ServiceProvider { get; set; }
    }
}
