using Microsoft.AspNetCore.Http;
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
/// Builds the AuthnRequest of a service provider from its per-request options.
/// </summary>
public class SamlSingleSignOnRequestGenerator : BaseRequestGenerator, ISamlSingleSignOnRequestGenerator
{
    private readonly IDateTimeService dateTimeService;
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly SamlSpOptions samlOptions;

    public SamlSingleSignOnRequestGenerator(
        ISamlBindingService bindingService,
        IDateTimeService dateTimeService,
        ISamlArtifactService artifactService,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        IHttpContextAccessor httpContextAccessor,
        SamlSpOptions samlOptions,
        SigningOptions signingOptions,
        ILogger<ISamlSingleSignOnRequestGenerator> logger,
        ISamlMessageXmlSerializer samlMessageXmlSerializer)
        : base(bindingService, artifactService, signingCertificateStore, artifactStore, samlOptions, samlOptions?.CspOptions, signingOptions, logger, samlMessageXmlSerializer)
    {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        this.samlOptions = samlOptions;
    }

    protected override Task<SamlRequest> CreateRequest(EntityId issuer, Uri destination)
    {
        // IssueInstant is the only value not copied from the options, and no NotOnOrAfter is set
        // on an AuthnRequest.
        var request = new SamlRequest
        {
            Type = "AuthnRequest",
            Destination = destination,
            Issuer = issuer,
            IssueInstant = dateTimeService.GetCurrentUtcDateTime().UtcDateTime.ToSaml2DateTimeString(),
            ForceAuthentication = samlOptions.ForceAuthentication,
            ProtocolBinding = samlOptions.ProtocolBinding,
            NameIdPolicy = samlOptions.NameIdPolicy,
            RequestedAuthenticationContext = samlOptions.RequestedAuthenticationContext,
            Subject = samlOptions.AuthenticationRequestSubject,
            AllowedIdPs = samlOptions.AllowedIdPs
        };

        // The consumer service is named either by its index in the metadata or by its address.
        if (samlOptions.AttributeConsumingServiceIndex.HasValue)
        {
            // When an index is set, no URL is sent, so the request never carries both.
            request.AssertionConsumimgServiceIndex = samlOptions.AttributeConsumingServiceIndex;
        }
        else
        {
            // This is built from the current HTTP context, and the Uri constructor throws if the
            // endpoint string is not an absolute URI.
            request.AssertionConsumerServiceUrl = new Uri(samlOptions.GetSamlSpAcsEndpoint(httpContextAccessor.HttpContext));
        }

        // The work is synchronous; it is wrapped in a completed task to match the asynchronous
        // base method.
        return Task.FromResult(request);
    }
}
