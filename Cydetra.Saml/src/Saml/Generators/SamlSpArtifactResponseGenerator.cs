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
/// Answers a validated ArtifactResolve request with the message stored under its artifact. An
/// artifact is used once: it is removed when it is resolved, and an expired or unknown one
/// yields an empty success response, as the artifact binding prescribes.
/// </summary>
public class SamlSpArtifactResponseGenerator : ISamlArtifactResponseGenerator
{
    private readonly ISamlBindingService bindingService;
    private readonly IDateTimeService dateTimeService;
    private readonly ISamlTimeComparer timeComparer;
    private readonly ISamlSigningCertificateStore signingCertificateStore;
    private readonly ISamlArtifactStore artifactStore;
    private readonly SamlSpOptions options;
    private readonly SigningOptions signingOptions;
    private readonly ILogger<ISamlArtifactResponseGenerator> logger;
    private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;

    public SamlSpArtifactResponseGenerator(ISamlBindingService bindingService, ISamlSigningService signingService, IDateTimeService dateTimeService, ISamlTimeComparer timeComparer,
        ISamlSigningCertificateStore signingCertificateStore, ISamlArtifactStore artifactStore, SamlSpOptions options, SigningOptions signingOptions,
        ILogger<ISamlArtifactResponseGenerator> logger, ISamlMessageXmlSerializer samlMessageXmlSerializer)
    {
        this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
        ArgumentNullException.ThrowIfNull(signingService);
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.signingCertificateStore = signingCertificateStore ?? throw new ArgumentNullException(nameof(signingCertificateStore));
        this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.signingOptions = signingOptions ?? throw new ArgumentNullException(nameof(signingOptions));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new ArgumentNullException(nameof(samlMessageXmlSerializer));
    }

    public async Task<GeneratedSoapMessage> CreateSoapBindingResponse(ValidatedSamlMessage artifactResolveRequest, string issuer)
    {
        // This also catches a null validated message.
        if (artifactResolveRequest?.Message is not SamlArtifactResolutionRequest request)
        {
            throw new InvalidOperationException("Artifact response generator received no artifact resolve request");
        }

        // The status stays Success even when no message is attached. An unknown or rejected
        // artifact yields an empty answer, not an error.
        var response = new SamlArtifactResponse
        {
            Issuer = new EntityId(issuer),
            IssueInstant = dateTimeService.GetCurrentUtcDateTime().UtcDateTime.ToSaml2DateTimeString(),
            InResponseTo = request.Id,
            Status = new SamlResponseStatus("urn:oasis:names:tc:SAML:2.0:status:Success")
        };

        var data = await artifactStore.Get(request.Artifact);
        if (data != null)
        {
            // The artifact is removed before the checks, so it is spent even when the wrong party
            // or a late caller presents it. A second resolve finds nothing.
            await artifactStore.Remove(request.Artifact);
            // Both conditions must hold: the caller's issuer equals the stored EntityId, where
            // null matches null, and the expiration is not past, allowing for the configured
            // tolerance.
            if (data.EntityId == request.Issuer?.Id && !timeComparer.IsPast(data.Expiration, options.TimeComparisonTolerance))
            {
                response.SamlMessageXml = data.Message;
                response.SamlMessageType = data.MessageType;
            }
            else
            {
                logger.LogWarning("SAML artifact {artifact} is expired or was issued to another party", request.Artifact);
            }
        }

        // Unlike the logout response generator, the signature algorithm here comes from the
        // signing options.
        var soapMessage = await bindingService.CreateSoapBindingPayload(new SoapBindingRequest
        {
            Message = samlMessageXmlSerializer.Serialize(response),
            SignatureAlgorithm = signingOptions.SignatureAlgorithm,
            SigningCertificate = await signingCertificateStore.GetSigningCertificate(),
            SigningOptions = signingOptions
        });

        return new GeneratedSoapMessage { Message = response, SoapMessage = soapMessage };
    }
}
