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
/// Builds the LogoutRequest for the signed-in user; it needs the user's name identifier.
/// </summary>
public class SamlSingleLogoutRequestGenerator : BaseRequestGenerator, ISamlSingleLogoutRequestGenerator
{
    private readonly IDateTimeService dateTimeService;
    private readonly ISamlNameIdService nameIdService;
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly SamlSpOptions samlOptions;

    public SamlSingleLogoutRequestGenerator(
        ISamlBindingService bindingService,
        IDateTimeService dateTimeService,
        ISamlNameIdService nameIdService,
        ISamlArtifactService artifactService,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        IHttpContextAccessor httpContextAccessor,
        SamlSpOptions samlOptions,
        SigningOptions signingOptions,
        ILogger<ISamlSingleLogoutRequestGenerator> logger,
        ISamlMessageXmlSerializer samlMessageXmlSerializer)
        : base(bindingService, artifactService, signingCertificateStore, artifactStore, samlOptions, samlOptions?.CspOptions, signingOptions, logger, samlMessageXmlSerializer)
    {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.nameIdService = nameIdService ?? throw new ArgumentNullException(nameof(nameIdService));
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        this.samlOptions = samlOptions;
    }

    protected override async Task<SamlRequest> CreateRequest(EntityId issuer, Uri destination)
    {
        // The user is looked up under the sign-out scheme with the configured name identifier
        // claim type. If there is no such user, this throws rather than build a request without a
        // NameID.
        var nameId = await nameIdService.GetCurrentUser(samlOptions.SignOutScheme, samlOptions.NameIdClaimType)
                     ?? throw new InvalidOperationException("Cannot generate a logout request without an authenticated user");
        // One clock reading feeds both timestamps, so NotOnOrAfter is always exactly two minutes
        // after IssueInstant. For example, a request issued at 10:00:00Z is valid until 10:02:00Z.
        var now = dateTimeService.GetCurrentUtcDateTime().UtcDateTime;

        // SessionIndex is null in three cases: no claim type is configured, there is no HTTP
        // context, or the user lacks that claim.
        return new SamlRequest
        {
            Type = "LogoutRequest",
            Destination = destination,
            Issuer = issuer,
            NameId = nameId,
            SessionIndex = string.IsNullOrWhiteSpace(samlOptions.IdPSessionIndexClaimType)
                ? null
                : httpContextAccessor.HttpContext?.User.FindFirst(samlOptions.IdPSessionIndexClaimType)?.Value,
            IssueInstant = now.ToSaml2DateTimeString(),
            NotOnOrAfter = now.AddMinutes(2d).ToSaml2DateTimeString(),
            Reason = "urn:oasis:names:tc:SAML:2.0:logout:user"
        };
    }
}
