using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Signed LogoutRequests from the identity provider, with the identity provider's signing key.
/// </summary>
public class SamlSloRequestGenerator : ISamlSloRequestGenerator
{
    private readonly ISamlBindingService bindingService;
    private readonly IDateTimeService dateTimeService;
    private readonly ISamlKeyService keyService;
    private readonly ISamlMessageXmlSerializer serializer;
    private readonly SamlIdpOptions options;
    private readonly ILogger<ISamlSloRequestGenerator> logger;

    public SamlSloRequestGenerator(ISamlBindingService bindingService, IDateTimeService dateTimeService, ISamlKeyService keyService,
        ISamlMessageXmlSerializer serializer, SamlIdpOptions options, ILogger<ISamlSloRequestGenerator> logger)
    {
        this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.keyService = keyService ?? throw new ArgumentNullException(nameof(keyService));
        this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Each binding builds a new request with its own timestamp. Redirect and POST also get a new
    /// random relay state, while SOAP gets none.
    /// </summary>
    public async Task<GeneratedRedirectMessage> CreateRedirectBindingRequest(EntityId issuer, Uri destination, string subject)
    {
        logger.LogDebug("Creating SAML 2.0 redirect binding logout request");
        var request = CreateRequest(issuer, destination, subject);
        var relayState = CreateRelayState();
        // The certificate is fetched from the key service on every call. Without an X.509 key this
        // throws SigningKeyException and nothing is returned.
        var queryString = await bindingService.CreateRedirectBindingQueryString(new RedirectBindingRequest
        {
            Message = serializer.Serialize(request),
            MessageParameter = SamlConstants.SamlMessageParameters.SamlRequest,
            RelayState = relayState,
            SignatureAlgorithm = SignedXml.XmlDsigRSASHA256Url,
            SigningCertificate = await GetSigningCertificate(),
            SigningOptions = options.SigningOptions
        });

        // The relay state is returned with the message because it is random and cannot be derived
        // again later.
        return new GeneratedRedirectMessage { Message = request, RelayState = relayState, QueryString = queryString };
    }

    public async Task<GeneratedPostMessage> CreatePostBindingRequest(EntityId issuer, Uri destination, string subject)
    {
        logger.LogDebug("Creating SAML 2.0 post binding logout request");
        var request = CreateRequest(issuer, destination, subject);
        var relayState = CreateRelayState();
        // The form posts to destination.ToString(), the same URI the request's Destination holds.
        var html = await bindingService.CreatePostBindingHtml(new PostBindingRequest
        {
            Message = serializer.Serialize(request),
            MessageParameter = SamlConstants.SamlMessageParameters.SamlRequest,
            RelayState = relayState,
            SignatureAlgorithm = SignedXml.XmlDsigRSASHA256Url,
            SigningCertificate = await GetSigningCertificate(),
            SigningOptions = options.SigningOptions,
            Destination = destination.ToString()
        });

        return new GeneratedPostMessage { Message = request, RelayState = relayState, FormPostHtml = html, CspOptions = options.CspOptions };
    }

    public async Task<GeneratedSoapMessage> CreateSoapBindingRequest(EntityId issuer, Uri destination, string subject)
    {
        logger.LogDebug("Creating SAML 2.0 SOAP binding logout request");
        var request = CreateRequest(issuer, destination, subject);
        // A SOAP request has no relay state or message parameter.
        var soap = await bindingService.CreateSoapBindingPayload(new SoapBindingRequest
        {
            Message = serializer.Serialize(request),
            SignatureAlgorithm = SignedXml.XmlDsigRSASHA256Url,
            SigningCertificate = await GetSigningCertificate(),
            SigningOptions = options.SigningOptions
        });

        return new GeneratedSoapMessage { Message = request, SoapMessage = soap };
    }

    // 18 random bytes encode to 24 URL-safe characters; a fresh value for every request.
    private static string CreateRelayState() => Base64UrlTextEncoder.Encode(SamlCryptoRandom.CreateRandomBytes(18));

    private async Task<X509Certificate2> GetSigningCertificate()
    {
        var credentials = await keyService.GetSigningCredentials();
        // A null credential, a null key, or a key that is not an X509SecurityKey all throw the
        // same exception.
        if (credentials?.Key is not X509SecurityKey key)
        {
            throw new SigningKeyException("Signing keys missing");
        }

        return key.Certificate;
    }

    /// <summary>
    /// The subject becomes the NameID value as given, with no format set. One clock reading keeps
    /// NotOnOrAfter exactly two minutes after IssueInstant.
    /// </summary>
    private SamlRequest CreateRequest(EntityId issuer, Uri destination, string subject)
    {
        var now = dateTimeService.GetCurrentUtcDateTime().UtcDateTime;

        return new SamlRequest
        {
            Type = "LogoutRequest",
            Destination = destination,
            Issuer = issuer,
            NameId = new Saml2NameIdentifier(subject),
            IssueInstant = now.ToSaml2DateTimeString(),
            NotOnOrAfter = now.AddMinutes(2).ToSaml2DateTimeString(),
            Reason = "urn:oasis:names:tc:SAML:2.0:logout:user"
        };
    }
}
