using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Stores
{
    /// <summary>
    /// Generic signing certificate store that uses a <see cref="SamlKeyService"/> to load keys.
    /// </summary>
    public class SamlSigningCertificateStore : ISamlSigningCertificateStore
    {
        private readonly ISamlKeyService keyService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlSigningCertificateStore"/> class.
        /// </summary>
        /// <param name="keyService">
        /// A service for resolving security keys/certificates using one or more 'key resolvers'.
        /// </param>
        public SamlSigningCertificateStore(ISamlKeyService keyService)
        {
            this.keyService = keyService ?? throw new System.ArgumentNullException(nameof(keyService));
        }

        /// <summary>
        /// Fetches the current signing certificate.
        /// </summary>
        /// <returns>The signing certificate.</returns>
        public async Task<X509Certificate2> GetSigningCertificate()
        {
            var credentials = await keyService.GetSigningCredentials();

            // Only X509 keys yield a certificate.
            if (credentials is {Key: X509SecurityKey key})
            {
                return key.Certificate;
            }

            // Credentials that carry some other kind of key throw. Credentials that are null
            // return null, which means no signing certificate is configured.
            if (credentials is not null)
            {
                throw new SigningKeyException("Invalid signing key. Must be of type X509SecurityKey");
            }

            return null;
        }

        /// <summary>
        /// Fetch all current validation keys/certificates.
        /// </summary>
        /// <returns>A collection of certificates that are valid for signature validation.</returns>
        public Task<IEnumerable<SamlSecurityKey>> GetValidationKeys()
        {
            return keyService.GetValidationKeys();
        }
    }
}
