using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace IdentityServer4.Saml.TokenHandling
{
    class Saml2pSecurityTokenHandler : Saml2SecurityTokenHandler
    {
        public Saml2pSecurityTokenHandler(X509Certificate2 encryptionCertificate = null)
        {
            // The encryption certificate is handed to the serializer; it may be null.
            Serializer = new Saml2pSerializer(encryptionCertificate);
        }

        /// <summary>
        /// Makes the protected base method callable from outside the class.
        /// </summary>
        public ClaimsIdentity CreateClaimsIdentity(Saml2SecurityToken samlToken, string issuer,
            TokenValidationParameters validationParameters)
        {
            return base.CreateClaimsIdentity(samlToken, issuer, validationParameters);
        }

        // This method is used to parse assertions (specifically attribute values) when verifying tokens
        // It was erroring on the 'declarationReference' element, which isn't exactly required, but is defined in the URI
        // Solution: null out the .DeclarationReference attribute before parsing
        protected override void ProcessAuthenticationStatement(Saml2AuthenticationStatement statement, ClaimsIdentity identity, string issuer)
        {
            // check that if we've got a non null AuthenticationContext
            // that we set the DeclarationReference to null otherwise throw a wobbly
            if (statement.AuthenticationContext != null)
            {
                // This changes the statement passed in, not a copy, before the base method reads
                // it.
                statement.AuthenticationContext.DeclarationReference = null;
            }
            base.ProcessAuthenticationStatement(statement, identity, issuer);
        }
    }
}
