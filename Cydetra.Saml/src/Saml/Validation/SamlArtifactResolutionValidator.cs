using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Validators;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Validates the SOAP artifact response from the identity provider: it must answer our request,
/// be recent, come from the identity provider and carry a valid signature when one is required.
/// </summary>
public class SamlArtifactResolutionValidator : ISamlArtifactResolveValidator
{
    private readonly ISamlSignatureValidationService signatureValidationService;
    private readonly ISamlTimeComparer timeComparer;
    private readonly SamlSpOptions options;
    private readonly ILogger<ISamlArtifactResolveValidator> logger;

    public SamlArtifactResolutionValidator(ISamlSignatureValidationService signatureValidationService, ISamlTimeComparer timeComparer, SamlSpOptions options, ILogger<ISamlArtifactResolveValidator> logger)
    {
        this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// artifactResolveRequestId is the ID of the ArtifactResolve request that this response must
    /// answer.
    /// </summary>
    public async Task<SamlValidationResult> Validate(string soapResponse, IdentityProvider identityProvider, Saml2Id artifactResolveRequestId)
    {
        // Innermost runs first: the SOAP envelope, then the reference to our request, the issue
        // instant, the issuing identity provider, and the signature last. Each link stops at the
        // first error from the links inside it.
        var result = await new SamlArtifactMessageSignatureValidator(
            signatureValidationService,
            options.RequireSignedArtifactResponses,
            new IdentityProviderValidator(
                identityProvider,
                new IssueInstantValidator(
                    timeComparer,
                    options.TimeComparisonTolerance,
                    options.MessageTrustLength,
                    new SamlArtifactResponseValidator(artifactResolveRequestId, new SamlSoapValidator(soapResponse)))))
            .Validate();

        // Only failures are logged. The result is returned either way.
        if (result.IsError)
        {
            logger.LogError("SAML artifact response validation failed: {error} {description}", result.Error, result.ErrorDescription);
        }

        return result;
    }
}
