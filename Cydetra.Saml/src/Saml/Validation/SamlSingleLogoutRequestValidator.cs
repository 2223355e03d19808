using System.Collections.Specialized;
using System.Security.Claims;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation.Validators;

namespace Cydetra.Saml.Validation;

/// <summary>
/// The identity provider's validation of a service provider's LogoutRequest: parsing, core
/// parameters, logout rules, issue instant, the sending service provider, then the signature.
/// </summary>
public class SamlSingleLogoutRequestValidator : ISamlSingleLogoutRequestValidator
{
    private readonly ISamlTimeComparer timeComparer;
    private readonly ISamlSignatureValidationService signatureValidationService;
    private readonly ISamlEndpointService endpointService;
    private readonly ISamlClientStore clientStore;
    private readonly IServiceProviderStore serviceProviderStore;
    private readonly SamlIdpOptions options;
    private readonly ILogger<ISamlSingleLogoutRequestValidator> logger;

    public SamlSingleLogoutRequestValidator(ISamlTimeComparer timeComparer, ISamlSignatureValidationService signatureValidationService,
        ISamlEndpointService endpointService, ISamlClientStore clientStore, IServiceProviderStore serviceProviderStore,
        SamlIdpOptions options, ILogger<ISamlSingleLogoutRequestValidator> logger)
    {
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
        this.clientStore = clientStore ?? throw new ArgumentNullException(nameof(clientStore));
        this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<SamlValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl, string rootUrl, string issuerUri, ClaimsPrincipal subject = null)
    {
        // Innermost runs first: parameters are read, then core parameters, logout request rules,
        // issue instant and the sending service provider, with the signature last. Each link stops
        // at the first error from the links inside it, so the signature is checked only after the
        // service provider has been found.
        var result = await new SignatureValidator(
                options.RequireSignedLogoutRequests,
                signatureValidationService,
                new ServiceProviderValidator(
                    clientStore,
                    serviceProviderStore,
                    endpointService,
                    new IssueInstantValidator(
                        timeComparer,
                        options.TimeComparisonTolerance,
                        options.MessageTrustLength,
                        new SamlLogoutRequestValidator(
                            timeComparer,
                            options.TimeComparisonTolerance,
                            false,
                            new CoreParameterValidator(
                                new SamlRequestValidator(parameters, bindingType, rawUrl, rootUrl, issuerUri, subject))))))
            .Validate();

        // Only failures are logged. The result is returned either way.
        if (result.IsError)
        {
            logger.LogError("SAML logout request invalid: {error} {description}", result.Error, result.ErrorDescription);
        }

        return result;
    }
}

/// <summary>
/// The identity provider's validation of a service provider's LogoutResponse.
/// </summary>
public class SamlSingleLogoutIdpResponseValidator : ISamlSingleLogoutIdpResponseValidator
{
    private readonly ISamlTimeComparer timeComparer;
    private readonly ISamlSignatureValidationService signatureValidationService;
    private readonly ISamlEndpointService endpointService;
    private readonly ISamlClientStore clientStore;
    private readonly IServiceProviderStore serviceProviderStore;
    private readonly SamlIdpOptions options;
    private readonly ILogger<ISamlSingleLogoutIdpResponseValidator> logger;

    public SamlSingleLogoutIdpResponseValidator(ISamlTimeComparer timeComparer, ISamlSignatureValidationService signatureValidationService,
        ISamlEndpointService endpointService, ISamlClientStore clientStore, IServiceProviderStore serviceProviderStore,
        SamlIdpOptions options, ILogger<ISamlSingleLogoutIdpResponseValidator> logger)
    {
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
        this.clientStore = clientStore ?? throw new ArgumentNullException(nameof(clientStore));
        this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<SamlValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl, string rootUrl, string issuerUri)
    {
        // Same order as for requests. The signature link is driven by
        // RequireSignedLogoutResponses, not by the request option.
        var result = await new SignatureValidator(
                options.RequireSignedLogoutResponses,
                signatureValidationService,
                new ServiceProviderValidator(
                    clientStore,
                    serviceProviderStore,
                    endpointService,
                    new IssueInstantValidator(
                        timeComparer,
                        options.TimeComparisonTolerance,
                        options.MessageTrustLength,
                        new SamlLogoutResponseValidator(
                            new CoreParameterValidator(
                                new SamlRequestValidator(parameters, bindingType, rawUrl, rootUrl, issuerUri))))))
            .Validate();

        if (result.IsError)
        {
            logger.LogError("SAML logout response invalid: {error} {description}", result.Error, result.ErrorDescription);
        }

        return result;
    }
}
