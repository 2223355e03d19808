using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Builds the signed SOAP ArtifactResolve request that exchanges an artifact for its message.
/// </summary>
public class SamlArtifactResolutionRequestGenerator : ISamlArtifactResolutionRequestGenerator
{
    private readonly IDateTimeService dateTimeService;
    private readonly ISamlBindingService bindingService;
    private readonly ISamlSigningCertificateStore signingCertificateStore;
    private readonly SigningOptions signingOptions;
    private readonly ILogger<ISamlArtifactResolutionRequestGenerator> logger;
    private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;

    /// <summary>
    /// Each dependency is required; a null one throws here rather than on first use.
    /// </summary>
    public SamlArtifactResolutionRequestGenerator(IDateTimeService dateTimeService, ISamlBindingService bindingService, ISamlSigningCertificateStore signingCertificateStore,
        SigningOptions signingOptions, ILogger<ISamlArtifactResolutionRequestGenerator> logger, ISamlMessageXmlSerializer samlMessageXmlSerializer)
    {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
        this.signingCertificateStore = signingCertificateStore ?? throw new ArgumentNullException(nameof(signingCertificateStore));
        this.signingOptions = signingOptions ?? throw new ArgumentNullException(nameof(signingOptions));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new ArgumentNullException(nameof(samlMessageXmlSerializer));
    }

    public async Task<GeneratedSoapMessage> CreateArtifactResolveRequest(EntityId issuer, string artifact, Uri destination)
    {
        ArgumentNullException.ThrowIfNull(issuer);
        ArgumentNullException.ThrowIfNull(destination);
        // A blank or whitespace artifact also throws ArgumentNullException, not ArgumentException.
        if (string.IsNullOrWhiteSpace(artifact))
        {
            throw new ArgumentNullException(nameof(artifact));
        }

        logger.LogDebug("Creating SAML artifact resolve request");

        var request = new SamlArtifactResolutionRequest
        {
            Issuer = issuer,
            Destination = destination,
            IssueInstant = dateTimeService.GetCurrentUtcDateTime().UtcDateTime.ToSaml2DateTimeString(),
            Artifact = artifact
        };

        // The binding service gets the configured algorithm and a certificate fetched from the
        // store on every call.
        var soapMessage = await bindingService.CreateSoapBindingPayload(new SoapBindingRequest
        {
            Message = samlMessageXmlSerializer.Serialize(request),
            SignatureAlgorithm = signingOptions.SignatureAlgorithm,
            SigningCertificate = await signingCertificateStore.GetSigningCertificate(),
            SigningOptions = signingOptions
        });

        // Message keeps the request object; SoapMessage holds the text to send.
        return new GeneratedSoapMessage { Message = request, SoapMessage = soapMessage };
    }
}
