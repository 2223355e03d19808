using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Answers a validated logout request with a success LogoutResponse, sent to the request's
/// response destination by POST, redirect or artifact. The request's relay state goes back with
/// it.
/// </summary>
public class SamlSingleLogoutResponseGenerator : ISamlSingleLogoutResponseGenerator
{
    /// <summary>
    /// Both POST and redirect responses use this one fixed algorithm.
    /// </summary>
    private const string SignatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

    private readonly ISamlBindingService bindingService;
    private readonly IDateTimeService dateTimeService;
    private readonly ISamlArtifactService artifactService;
    private readonly ISamlSigningCertificateStore signingCertificateStore;
    private readonly ISamlArtifactStore artifactStore;
    private readonly SamlOptions samlOptions;
    private readonly SamlCspOptions cspOptions;
    private readonly SigningOptions signingOptions;
    private readonly ILogger<ISamlSingleLogoutResponseGenerator> logger;
    private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;

    public SamlSingleLogoutResponseGenerator(ISamlBindingService bindingService, IDateTimeService dateTimeService, ISamlArtifactService artifactService,
        ISamlSigningCertificateStore signingCertificateStore, ISamlArtifactStore artifactStore, SamlOptions samlOptions, SamlCspOptions cspOptions,
        SigningOptions signingOptions, ILogger<ISamlSingleLogoutResponseGenerator> logger, ISamlMessageXmlSerializer samlMessageXmlSerializer)
    {
        this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.artifactService = artifactService ?? throw new ArgumentNullException(nameof(artifactService));
        this.signingCertificateStore = signingCertificateStore ?? throw new ArgumentNullException(nameof(signingCertificateStore));
        this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
        this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
        this.cspOptions = cspOptions ?? throw new ArgumentNullException(nameof(cspOptions));
        this.signingOptions = signingOptions ?? throw new ArgumentNullException(nameof(signingOptions));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new ArgumentNullException(nameof(samlMessageXmlSerializer));
    }

    public async Task<GeneratedPostMessage> CreatePostBindingResponse(ValidatedSamlMessage request, string issuer)
    {
        // CreateResponse throws before any certificate is fetched or anything is serialized if the
        // request is not a SamlRequest or has no response destination.
        var response = CreateResponse(request, issuer);
        var html = await bindingService.CreatePostBindingHtml(new PostBindingRequest
        {
            Message = samlMessageXmlSerializer.Serialize(response),
            MessageParameter = SamlConstants.SamlMessageParameters.SamlResponse,
            RelayState = request.RelayState,
            SignatureAlgorithm = SignatureAlgorithm,
            SigningCertificate = await signingCertificateStore.GetSigningCertificate(),
            SigningOptions = signingOptions,
            Destination = response.Destination.OriginalString
        });

        // The request's relay state is echoed back unchanged, and it may be null.
        return new GeneratedPostMessage { Message = response, RelayState = request.RelayState, FormPostHtml = html, CspOptions = cspOptions };
    }

    public async Task<GeneratedRedirectMessage> CreateRedirectBindingResponse(ValidatedSamlMessage request, string issuer)
    {
        // Each binding builds its own response, so each call gets a fresh IssueInstant.
        var response = CreateResponse(request, issuer);
        var queryString = await bindingService.CreateRedirectBindingQueryString(new RedirectBindingRequest
        {
            Message = samlMessageXmlSerializer.Serialize(response),
            MessageParameter = SamlConstants.SamlMessageParameters.SamlResponse,
            RelayState = request.RelayState,
            SignatureAlgorithm = SignatureAlgorithm,
            SigningCertificate = await signingCertificateStore.GetSigningCertificate(),
            SigningOptions = signingOptions
        });

        return new GeneratedRedirectMessage { Message = response, RelayState = request.RelayState, QueryString = queryString };
    }

    /// <summary>
    /// The response is stored under a new artifact, which reaches the identity provider by
    /// redirect or POST as the options say.
    /// </summary>
    public async Task<GeneratedMessage> CreateArtifactBindingResponse(ValidatedSamlMessage request, string issuer)
    {
        var response = CreateResponse(request, issuer);
        var artifact = artifactService.CreateArtifact(issuer, 0);
        var now = dateTimeService.GetCurrentUtcDateTime().UtcDateTime;

        // The message is stored before the artifact is handed out, so the artifact can be resolved
        // as soon as it arrives. EntityId is the requester's issuer and is null when the request
        // has none. Expiration is the creation time plus ArtifactLifeTime: a one-minute lifetime
        // from 10:00:00 expires at 10:01:00.
        await artifactStore.Store(artifact, new SamlArtifactData
        {
            EntityId = request.Message.Issuer?.Id,
            Message = samlMessageXmlSerializer.Serialize(response).OuterXml,
            MessageType = response.Type,
            CreationTime = now,
            Expiration = now.Add(samlOptions.ArtifactLifeTime)
        });

        // Only redirect and POST can carry the artifact. Any other setting falls through to the
        // error result, and by then the artifact is already stored.
        if (samlOptions.ArtifactDeliveryBindingType == SamlConstants.Bindings.HttpRedirect)
        {
            var queryString = await bindingService.CreateRedirectBindingQueryString(new SamlArtifactRedirectBindingRequest(artifact, request.RelayState));
            return new GeneratedRedirectMessage { Message = response, RelayState = request.RelayState, QueryString = queryString };
        }

        if (samlOptions.ArtifactDeliveryBindingType == SamlConstants.Bindings.HttpPost)
        {
            var html = await bindingService.CreatePostBindingHtml(new SamlArtifactPostBindingRequest(artifact, response.Destination.OriginalString, request.RelayState));
            return new GeneratedPostMessage { Message = response, RelayState = request.RelayState, FormPostHtml = html, CspOptions = cspOptions };
        }

        // The error result carries no message, relay state or query string, so callers must check
        // Error.
        return new GeneratedRedirectMessage
        {
            Error = $"Unsupported artifact delivery binding type '{samlOptions.ArtifactDeliveryBindingType}'",
            ErrorDescription = $"Artifact can only be delivered using '{SamlConstants.Bindings.HttpPost}' or '{SamlConstants.Bindings.HttpRedirect}'."
        };
    }

    private SamlResponse CreateResponse(ValidatedSamlMessage request, string issuer)
    {
        // A null request also fails this test through the null-conditional access.
        if (request?.Message is not SamlRequest)
        {
            throw new InvalidOperationException("Logout response generator received no logout request");
        }

        // Location must be an absolute URI, or the Uri constructor below throws.
        if (request.ResponseDestination == null)
        {
            throw new InvalidOperationException("Logout request has no response destination");
        }

        logger.LogDebug("Creating SAML logout response");

        // InResponseTo ties the response to the request's Id. The status is always Success, since
        // this generator never reports a failed logout.
        return new SamlResponse
        {
            Type = "LogoutResponse",
            Issuer = new EntityId(issuer),
            IssueInstant = dateTimeService.GetCurrentUtcDateTime().UtcDateTime.ToSaml2DateTimeString(),
            Destination = new Uri(request.ResponseDestination.Location),
            InResponseTo = request.Message.Id,
            Status = new SamlResponseStatus("urn:oasis:names:tc:SAML:2.0:status:Success")
        };
    }
}
