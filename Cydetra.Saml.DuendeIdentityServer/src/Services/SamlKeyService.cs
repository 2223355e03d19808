using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
    /// <summary>
    /// SAML Key Service
    /// </summary>
    public class SamlKeyService : SamlBaseKeyService
    {
        /// <summary>
        /// Key material service
        /// </summary>
        private readonly Duende.IdentityServer.Services.IKeyMaterialService keyMaterialService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlKeyService"/> class.
        /// </summary>
        /// <param name="keyMaterialService">Key material service</param>
        public SamlKeyService(Duende.IdentityServer.Services.IKeyMaterialService keyMaterialService)
        {
            this.keyMaterialService = keyMaterialService ?? throw new System.ArgumentNullException(nameof(keyMaterialService));
        }

        /// <summary>
        /// Gets the signing credentials from key store.
        /// </summary>
        /// <returns>The signing credentials to sign saml responses.</returns>
        protected override Task<SigningCredentials> GetSigningCredentialsFromKeyStore()
        {
            // Only RS256 keys are requested, so SAML responses are signed with the server's RSA
            // signing key.
            return keyMaterialService.GetSigningCredentialsAsync(new string[] { "RS256" });
        }

        /// <summary>
        /// Converts the validation keys to SAML data types.
        /// </summary>
        /// <returns>Key material keys</returns>
        public override async Task<IEnumerable<SamlSecurityKey>> GetValidationKeys()
        {
            // Validation keys come from the same key material service that publishes the server's
            // OIDC keys.
            var keys = await keyMaterialService.GetValidationKeysAsync();

            // Null keys and keys that CreateSamlSecurityKey cannot convert are filtered out; a
            // null key list yields an empty list.
            return keys?.Select(x => CreateSamlSecurityKey(x?.Key, x?.SigningAlgorithm))
                        .Where(y => y != null)
                        ?? new List<SamlSecurityKey>();
        }
    }
}
