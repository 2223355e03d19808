using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Validators;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Validates an ArtifactResolve request that the identity provider sends to this service
/// provider's artifact resolution service.
/// </summary>
public class SamlArtifactResolveSpRequestValidator : ISamlArtifactResolveSpRequestValidator
{
    private readonly ISamlSignatureValidationService signatureValidationService;
    private readonly ISamlTimeComparer timeComparer;
    private readonly ISamlMessageDestinationValidator messageDestinationValidator;
    private readonly SamlSpOptions options;
    private readonly ILogger<ISamlArtifactResolveSpRequestValidator> logger;

    public SamlArtifactResolveSpRequestValidator(ISamlSignatureValidationService signatureValidationService, ISamlTimeComparer timeComparer,
        ISamlMessageDestinationValidator messageDestinationValidator, SamlSpOptions options, ILogger<ISamlArtifactResolveSpRequestValidator> logger)
    {
        this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.messageDestinationValidator = messageDestinationValidator ?? throw new ArgumentNullException(nameof(messageDestinationValidator));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// The request comes from the given identity provider over SOAP.
    /// </summary>
    public async Task<SamlValidationResult> Validate(string soapRequest, IdentityProvider identityProvider)
    {
        // Innermost runs first: the SOAP envelope, the ArtifactResolve request, the issue instant,
        // the destination, the identity provider, then the signature. Unlike artifact responses,
        // this chain also checks the destination.
        var result = await new SamlArtifactMessageSignatureValidator(
            signatureValidationService,
            options.RequireSignedArtifactResolveRequests,
            new IdentityProviderValidator(
                identityProvider,
                new SamlSpDestinationValidator(
                    messageDestinationValidator,
                    new IssueInstantValidator(
                        timeComparer,
                        options.TimeComparisonTolerance,
                        options.MessageTrustLength,
                        new SamlArtifactResolveRequestValidator(new SamlSoapValidator(soapRequest))))))
            .Validate();

        if (result.IsError)
        {
            logger.LogError("SAML artifact resolve request validation failed: {error} {description}", result.Error, result.ErrorDescription);
        }

        return result;
    }
}
