/*
 * Specializes the SAML 2.0 token handler in two ways. It installs SamlSerializer, so token reading
 * uses that class's encrypted-ID and authentication-context handling. It also drops any
 * authentication context declaration reference before claims are built from an authentication
 * statement. CreateClaimsIdentity is exposed publicly and simply forwards to the base
 * implementation.
 */
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.Saml.TokenHandling
{
    internal class SamlSecurityTokenHandler : Saml2SecurityTokenHandler
    {
        public SamlSecurityTokenHandler(
            ISamlDecryptionService decryptionService,
            SamlSpOptions options,
            X509Certificate2 encryptionCertificate = null)
        {
            // The decryption service, options and optional certificate are passed straight to the
            // serializer, which throws if the service or the options are null.
            Serializer = new SamlSerializer(decryptionService, options, encryptionCertificate);
        }

        public new ClaimsIdentity CreateClaimsIdentity(Saml2SecurityToken samlToken, string issuer, Microsoft.IdentityModel.Tokens.TokenValidationParameters validationParameters)
        {
            return base.CreateClaimsIdentity(samlToken, issuer, validationParameters);
        }

        /// <summary>
        /// Called after reading a statement but before any <see cref="Claim"/> are created from it.
        /// Clears the authentication context declaration ref.
        /// </summary>
        /// <param name="statement">the <see cref="Saml2AuthenticationStatement"/> that was read.</param>
        protected override void ProcessAuthenticationStatement(
            Saml2AuthenticationStatement statement,
            ClaimsIdentity identity,
            string issuer)
        {
            // A statement without an AuthnContext passes through unchanged.
            if (statement.AuthenticationContext is not null)
            {
                // The reference is cleared before the base call, so the base processing never sees
                // a declaration reference, including one that SamlSerializer filled in from an
                // AuthnContextDecl.
                statement.AuthenticationContext.DeclarationReference = null;
            }

            base.ProcessAuthenticationStatement(statement, identity, issuer);
        }
    }
}
