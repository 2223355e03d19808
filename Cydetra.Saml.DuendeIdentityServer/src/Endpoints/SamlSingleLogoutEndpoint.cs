/*
 * Runs SAML single logout through the shared base endpoint and makes the end-session step an
 * IdentityServer one. The constructor only forwards its dependencies, in the same order, to
 * SamlBaseSingleLogoutEndpoint. The single override supplies the result type, so the logout flow
 * itself lives in the base class and the injected services.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.DuendeIdentityServer.Endpoints.Results;
using Cydetra.Saml.Endpoints;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Generators;
using Cydetra.Saml.LogoutMessages;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.DuendeIdentityServer.Endpoints;

internal class SamlSingleLogoutEndpoint : SamlBaseSingleLogoutEndpoint
{
    /// <summary>
    /// Nothing is stored here; every dependency goes straight to the base constructor.
    /// </summary>
    public SamlSingleLogoutEndpoint(
        ISamlSingleLogoutRequestValidator requestValidator,
        ISamlSingleLogoutIdpResponseValidator responseValidator,
        ISamlSingleLogoutResponseGenerator generator,
        ISamlPersistedGrantService persistedGrantService,
        ISamlUserSessionService userSessionService,
        ISamlSignOutUrlGenerationService signOutService,
        ISamlArtifactResolutionService artifactResolutionService,
        ISamlNameValueCollectionConverter nameValueCollectionConverter,
        ISamlIdentityServerLogoutMessageStore logoutMessageStore,
        ISamlPathConfiguration pathConfiguration,
        ISamlIterativeSloService iterativeSloService,
        SamlIdpOptions options,
        ILogger<SamlSingleLogoutEndpoint> logger)
        : base(requestValidator,
            responseValidator,
            generator,
            persistedGrantService,
            userSessionService,
            signOutService,
            artifactResolutionService,
            nameValueCollectionConverter,
            logoutMessageStore,
            pathConfiguration,
            iterativeSloService,
            options,
            logger)
    {
    }

    /// <summary>
    /// Each call returns a new IdentityServerEndSessionResult that carries the given outcome and
    /// hands the response to Duende's EndSessionResult when it runs.
    /// </summary>
    protected override ISamlEndpointResult CreateEndSessionResult(bool isError, string? error, string? errorDescription)
    {
        return new IdentityServerEndSessionResult(isError, error, errorDescription);
    }
}
