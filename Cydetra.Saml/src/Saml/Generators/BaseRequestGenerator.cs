/*
 * Turns a SAML request built by a subclass into a message ready to send over the HTTP-Redirect,
 * HTTP-POST or artifact binding. Each public method calls the abstract CreateRequest, serializes
 * the result with the injected serializer and draws a fresh relay state. The redirect and POST
 * paths then hand the XML, the signing certificate and the signing options to the binding service.
 * The artifact path instead stores the serialized request under a new artifact and sends only that
 * artifact. Collaborators arrive through the constructor and are held read-only, so no per-request
 * state is kept between calls.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Generators;

public abstract class BaseRequestGenerator : ISamlRequestGenerator
{
    private readonly ISamlBindingService bindingService;
    private readonly ISamlArtifactService artifactService;
    private readonly ISamlSigningCertificateStore signingCertificateStore;
    private readonly ISamlArtifactStore artifactStore;
    private readonly ILogger<ISamlRequestGenerator> logger;
    private readonly SamlOptions samlOptions;
    private readonly SamlCspOptions cspOptions;
    private readonly SigningOptions signingOptions;
    private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;

    /// <summary>
    /// Every dependency is required; a null argument throws here at construction rather than later
    /// on first use.
    /// </summary>
    protected BaseRequestGenerator(ISamlBindingService bindingService, ISamlArtifactService artifactService, ISamlSigningCertificateStore signingCertificateStore, ISamlArtifactStore artifactStore, SamlOptions samlOptions, SamlCspOptions cspOptions, SigningOptions signingOptions, ILogger<ISamlRequestGenerator> logger, ISamlMessageXmlSerializer samlMessageXmlSerializer)
    {
        this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
        this.artifactService = artifactService ?? throw new ArgumentNullException(nameof(artifactService));
        this.signingCertificateStore = signingCertificateStore ?? throw new ArgumentNullException(nameof(signingCertificateStore));
        this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
        this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
        this.cspOptions = cspOptions ?? throw new ArgumentNullException(nameof(cspOptions));
        this.signingOptions = signingOptions ?? throw new ArgumentNullException(nameof(signingOptions));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new ArgumentNullException(nameof(samlMessageXmlSerializer));
    }

    /// <summary>
    /// Implemented by subclasses to build the concrete request for the issuer and destination; the
    /// POST path reads Destination from the result, so the returned request must carry one.
    /// </summary>
    protected abstract Task<SamlRequest> CreateRequest(EntityId issuer, Uri destination);

    public async Task<GeneratedRedirectMessage> CreateRedirectBindingRequest(EntityId issuer, Uri destination)
    {
        logger.LogDebug("Creating SAML redirect binding request");

        var request = await this.CreateRequest(issuer, destination);

        var requestXml = this.samlMessageXmlSerializer.Serialize(request);

        if (this.samlOptions.LogSamlMessages)
        {
            this.logger.LogDebug("Generated SAML request:\n" + requestXml.OuterXml);
        }

        string relayState = this.GenerateRelayState();

        // The XML Signature URI for RSA with SHA-256; both front-channel paths always pass this
        // algorithm, and no option changes it.
        string signatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

        // The signing certificate is fetched from the store on every call, inside the initializer,
        // so whatever the store returns at that moment is what gets used.
        string queryString = await this.bindingService.CreateRedirectBindingQueryString(new RedirectBindingRequest
        {
            Message = requestXml,
            MessageParameter = SamlConstants.SamlMessageParameters.SamlRequest,
            RelayState = relayState,
            SignatureAlgorithm = signatureAlgorithm,
            SigningCertificate = await this.signingCertificateStore.GetSigningCertificate(),
            SigningOptions = this.signingOptions
        });

        return new GeneratedRedirectMessage
        {
            Message = request,
            RelayState = relayState,
            QueryString = queryString
        };
    }

    public async Task<GeneratedPostMessage> CreatePostBindingRequest(EntityId issuer, Uri destination)
    {
        this.logger.LogDebug("Creating SAML post binding request");

        var request = await this.CreateRequest(issuer, destination);

        var requestXml = this.samlMessageXmlSerializer.Serialize(request);

        if (this.samlOptions.LogSamlMessages)
        {
            this.logger.LogDebug("Generated SAML request:\n" + requestXml.OuterXml);
        }

        string relayState = this.GenerateRelayState();

        string signatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

        // Unlike the redirect path, the POST binding needs the destination URL for the form, taken
        // from the request built above; the returned message also carries the CSP options for the
        // page that renders the form.
        string formPostHtml = await bindingService.CreatePostBindingHtml(new PostBindingRequest
        {
            Message = requestXml,
            MessageParameter = SamlConstants.SamlMessageParameters.SamlRequest,
            RelayState = relayState,
            SignatureAlgorithm = signatureAlgorithm,
            SigningCertificate = await this.signingCertificateStore.GetSigningCertificate(),
            SigningOptions = this.signingOptions,
            Destination = request.Destination.OriginalString
        });

        return new GeneratedPostMessage
        {
            Message = request,
            RelayState = relayState,
            FormPostHtml = formPostHtml,
            CspOptions = cspOptions
        };
    }

    /// <summary>
    /// Unlike the other two paths, this one checks its arguments itself before building the
    /// request; issuerArsEndpointIndex is passed straight to the artifact service.
    /// </summary>
    public async Task<GeneratedMessage> CreateArtifactBindingRequest(EntityId issuer, EntityId destinationEntityId, Uri destination, int issuerArsEndpointIndex)
    {
        if (issuer == null)
        {
            throw new ArgumentNullException(nameof(issuer));
        }

        if (destinationEntityId == null)
        {
            throw new ArgumentNullException(nameof(destinationEntityId));
        }

        if (destination == null)
        {
            throw new ArgumentNullException(nameof(destination));
        }

        logger.LogDebug("Creating SAML Artifact binding request");

        var request = await CreateRequest(issuer, destination);

        var requestXml = samlMessageXmlSerializer.Serialize(request);

        string relayState = GenerateRelayState();

        // Create artifact creation object
        string artifact = artifactService.CreateArtifact(issuer.Id, issuerArsEndpointIndex);

        // The artifact is stored before the delivery binding is checked, so the store holds the
        // request even when the method ends with the unsupported-binding result.
        await StoreArtifact(destinationEntityId, request, artifact);

        if (samlOptions.LogSamlMessages)
        {
            logger.LogDebug("Generated and stored SAML artifact request {artifactRequest} for request {requestXml}.", artifact, requestXml.OuterXml);
        }

        // Delivery follows the global ArtifactDeliveryBindingType option; only the artifact and
        // relay state go to the browser, not the request XML, and no signing details are passed.
        if (samlOptions.ArtifactDeliveryBindingType == SamlConstants.Bindings.HttpRedirect)
        {
            string queryString = await this.bindingService.CreateRedirectBindingQueryString(new SamlArtifactRedirectBindingRequest(artifact, relayState));
            return new GeneratedRedirectMessage { RelayState = relayState, QueryString = queryString, Message = request };
        }

        if (samlOptions.ArtifactDeliveryBindingType == SamlConstants.Bindings.HttpPost)
        {
            string formPostHtml = await bindingService.CreatePostBindingHtml(new SamlArtifactPostBindingRequest(artifact, destination.OriginalString, relayState));
            return new GeneratedPostMessage { RelayState = relayState, FormPostHtml = formPostHtml, CspOptions = cspOptions, Message = request };
        }

        // Any other binding type yields a result with Error set and no Message, QueryString or
        // relay state, rather than an exception.
        return new GeneratedRedirectMessage
        {
            Error = $"Unsupported artifact delivery binding type '{samlOptions.ArtifactDeliveryBindingType}'",
            ErrorDescription = $"Artifact can only be delivered using '{SamlConstants.Bindings.HttpPost}' or '{SamlConstants.Bindings.HttpRedirect}'."
        };
    }

    /// <summary>
    /// Virtual; the default keeps the serialized request keyed by the artifact string, together
    /// with the destination entity ID, the message type and its validity window.
    /// </summary>
    protected virtual async Task StoreArtifact(EntityId destinationEntityId, SamlRequest request, string artifact)
    {
        if (destinationEntityId == null)
        {
            throw new ArgumentNullException(nameof(destinationEntityId));
        }

        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        if (string.IsNullOrWhiteSpace(artifact))
        {
            throw new ArgumentNullException(nameof(artifact));
        }

        // Creation time comes from the request's IssueInstant text, not from the clock, so a
        // request whose IssueInstant cannot be parsed cannot be stored.
        bool gotCreationTime = DateTime.TryParse(request.IssueInstant, out DateTime creationTime);

        if (!gotCreationTime)
        {
            throw new InvalidOperationException($"Unable to store artifact. Unable to determine message creation time.");
        }

        // The request is serialized again here rather than reusing the caller's XML, because this
        // method receives only the request object.
        var requestXml = this.samlMessageXmlSerializer.Serialize(request);

        // Expiration is measured from the parsed creation time; with an ArtifactLifeTime of five
        // minutes, an artifact issued at 10:00:00 expires at 10:05:00.
        await artifactStore.Store(artifact, new SamlArtifactData
        {
            EntityId = destinationEntityId.Id,
            Message = requestXml.OuterXml,
            MessageType = request.Type,
            CreationTime = creationTime,
            Expiration = creationTime.Add(samlOptions.ArtifactLifeTime)
        });
    }

    protected virtual string GenerateRelayState()
    {
        // Eighteen random bytes encode to exactly 24 Base64URL characters with no padding, since
        // 18 is a multiple of 3 (18 / 3 × 4 = 24).
        byte[] bytes = SamlCryptoRandom.CreateRandomBytes(18);

        return Base64UrlTextEncoder.Encode(bytes);
    }
}
