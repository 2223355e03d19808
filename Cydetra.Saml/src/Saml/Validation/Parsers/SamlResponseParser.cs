using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.TokenHandling;

namespace Cydetra.Saml.Validation.Parsers;

/// <summary>
/// Parses a decoded SAML response: its encrypted assertion is decrypted when the options allow
/// it, and its assertion is read into the response's Assertion and Identity. What can't be read
/// is left empty, for the validators to report.
/// </summary>
public class SamlResponseParser
{
    private readonly ISamlDecryptionService decryptionService;
    private readonly SamlSpOptions options;

    public SamlResponseParser(ISamlDecryptionService decryptionService, SamlSpOptions options)
    {
        this.decryptionService = decryptionService ?? throw new ArgumentNullException(nameof(decryptionService));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public async Task<SamlResponse> Parse(string xml)
    {
        var response = CreateResponse(xml);

        // Decryption is tried only when a certificate with a private key is configured. Otherwise
        // AssertionXml keeps whatever the response gave it.
        if (response.EncryptedAssertionXml != null && options.EncryptionCertificate?.HasPrivateKey == true)
        {
            try
            {
                response.AssertionXml = await decryptionService.DecryptXml(response.EncryptedAssertionXml, options.EncryptionCertificate.GetRSAPrivateKey());
            }
            catch (SamlDecryptionException)
            {
                // A failed decryption returns the response with no Assertion or Identity, and the
                // validators report it.
                return response;
            }
        }

        if (response.AssertionXml == null)
        {
            return response;
        }

        var tokenHandler = new SamlSecurityTokenHandler(decryptionService, options, options.EncryptionCertificate);
        // Unlike a failed decryption, an assertion that doesn't read as a SAML 2 token throws
        // here.
        if (tokenHandler.ReadToken(response.AssertionXml.OuterXml) is not Saml2SecurityToken token)
        {
            throw new SamlXmlParsingException("Failed to parse SAML response assertion");
        }

        response.Assertion = token.Assertion;
        // Empty validation parameters are used because this only reads claims. Checks are left to
        // the validators.
        response.Identity = tokenHandler.CreateClaimsIdentity(token, token.Issuer, new TokenValidationParameters());

        // The claim is added only when a claim type is configured and the first authentication
        // statement has a session index.
        if (!string.IsNullOrWhiteSpace(options.IdPSessionIndexClaimType)
            && token.Assertion.Statements.OfType<Saml2AuthenticationStatement>().FirstOrDefault()?.SessionIndex is { } sessionIndex)
        {
            response.Identity.AddClaim(new Claim(options.IdPSessionIndexClaimType, sessionIndex));
        }

        return response;
    }

    protected virtual SamlResponse CreateResponse(string xml) => new SamlResponse(xml);
}
