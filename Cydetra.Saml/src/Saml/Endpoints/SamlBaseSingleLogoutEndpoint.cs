using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.LogoutMessages;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Endpoints;

/// <summary>
/// The identity provider's single logout endpoint.
/// - A LogoutRequest from a service provider signs the user out here, then out of the session's
///   other service providers one after the other, and at last answers the requester.
/// - A LogoutResponse from a service provider moves on to the next one.
/// - The front-channel callback (slo/callback?logoutId=...) signs out of the service providers of
///   a logout that the host started.
/// The host decides how its own end-session step (and errors) are shown.
/// </summary>
public abstract class SamlBaseSingleLogoutEndpoint : ISamlEndpointHandler
{
    private readonly ISamlSingleLogoutRequestValidator requestValidator;
    private readonly ISamlSingleLogoutIdpResponseValidator responseValidator;
    private readonly ISamlSingleLogoutResponseGenerator generator;
    private readonly ISamlPersistedGrantService persistedGrantService;
    private readonly ISamlUserSessionService userSessionService;
    private readonly ISamlSignOutUrlGenerationService signOutService;
    private readonly ISamlArtifactResolutionService artifactResolutionService;
    private readonly ISamlNameValueCollectionConverter nameValueCollectionConverter;
    private readonly ISamlIdentityServerLogoutMessageStore logoutMessageStore;
    private readonly ISamlPathConfiguration pathConfiguration;
    private readonly ISamlIterativeSloService iterativeSloService;
    private readonly SamlIdpOptions options;
    private readonly ILogger logger;

    protected SamlBaseSingleLogoutEndpoint(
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
        ILogger logger)
    {
        this.requestValidator = requestValidator ?? throw new ArgumentNullException(nameof(requestValidator));
        this.responseValidator = responseValidator ?? throw new ArgumentNullException(nameof(responseValidator));
        this.generator = generator ?? throw new ArgumentNullException(nameof(generator));
        this.persistedGrantService = persistedGrantService ?? throw new ArgumentNullException(nameof(persistedGrantService));
        this.userSessionService = userSessionService ?? throw new ArgumentNullException(nameof(userSessionService));
        this.signOutService = signOutService;
        this.artifactResolutionService = artifactResolutionService;
        this.nameValueCollectionConverter = nameValueCollectionConverter ?? throw new ArgumentNullException(nameof(nameValueCollectionConverter));
        this.logoutMessageStore = logoutMessageStore ?? throw new ArgumentNullException(nameof(logoutMessageStore));
        this.pathConfiguration = pathConfiguration ?? throw new ArgumentNullException(nameof(pathConfiguration));
        this.iterativeSloService = iterativeSloService ?? throw new ArgumentNullException(nameof(iterativeSloService));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>The host's end-session step, or its error page when <paramref name="isError"/> is set.</summary>
    protected abstract ISamlEndpointResult CreateEndSessionResult(bool isError, string? error, string? errorDescription);

    public virtual async Task<ISamlEndpointResult> ProcessAsync(HttpContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Only GET and POST are accepted; any other method gets 405 before anything is read.
        var isGet = HttpMethods.IsGet(context.Request.Method);
        if (!isGet && !HttpMethods.IsPost(context.Request.Method))
        {
            return new SamlStatusCodeResult(HttpStatusCode.MethodNotAllowed);
        }

        // The suffix match is ordinal, so it is case-sensitive. It runs before any parameters are
        // read, so SAML parameters on a callback request are ignored.
        if (context.Request.Path.Value?.EndsWith(SamlLogoutMessageConstants.CallbackPath, StringComparison.Ordinal) == true)
        {
            var logoutId = context.Request.Query[SamlLogoutMessageConstants.LogoutIdParameter].ToString();
            var data = await iterativeSloService.Start(logoutId);
            // When Start returns null, the callback answers 200 with an empty body.
            return data == null ? new SamlStatusCodeResult(HttpStatusCode.OK) : await Continue(data);
        }

        // The binding follows the method: GET reads the query (HTTP-Redirect) and POST reads the
        // form (HTTP-POST). ReadFormAsync throws if a POST does not carry form content.
        var parameters = isGet
            ? nameValueCollectionConverter.Convert(context.Request.Query)
            : nameValueCollectionConverter.Convert(await context.Request.ReadFormAsync());
        var bindingType = isGet ? SamlBindings.HttpRedirect : SamlBindings.HttpPost;
        // Passed still encoded, because HTTP-Redirect signatures are computed over the query
        // string exactly as it was encoded.
        var rawUrl = context.Request.GetEncodedUrl();

        // SAMLRequest is checked first, so a message carrying both parameters is handled as a
        // request.
        if (parameters[SamlConstants.SamlMessageParameters.SamlRequest] != null)
        {
            return await ProcessLogoutRequest(context, parameters, bindingType, rawUrl);
        }

        if (parameters[SamlConstants.SamlMessageParameters.SamlResponse] != null)
        {
            var result = await responseValidator.Validate(parameters, bindingType, rawUrl, pathConfiguration.RootUrl, pathConfiguration.IssuerUri);
            if (result.IsError)
            {
                return CreateEndSessionResult(true, result.Error, result.ErrorDescription);
            }

            // InResponseTo ties the response to the LogoutRequest sent earlier. It is null when
            // the message is not a SamlResponse or lacks InResponseTo.
            var data = await iterativeSloService.Resume((result.ValidatedMessage.Message as SamlResponse)?.InResponseTo?.Value);
            return data == null
                ? CreateEndSessionResult(true, "Invalid SAML Response", "No logout in progress for this response")
                : await Continue(data);
        }

        return CreateEndSessionResult(true, "Invalid SAML Request", "No SAML message found");
    }

    private async Task<ISamlEndpointResult> ProcessLogoutRequest(HttpContext context, System.Collections.Specialized.NameValueCollection parameters, string bindingType, string rawUrl)
    {
        // Without a signed-in user, an empty unauthenticated principal is used. The validator then
        // still gets a non-null user, and SignOutAsync below is skipped.
        var user = await userSessionService.GetUser() ?? new ClaimsPrincipal(new ClaimsIdentity());
        var result = await requestValidator.Validate(parameters, bindingType, rawUrl, pathConfiguration.RootUrl, pathConfiguration.IssuerUri, user);
        if (result.IsError)
        {
            return CreateEndSessionResult(true, result.Error, result.ErrorDescription);
        }

        var request = result.ValidatedMessage;
        var stored = await logoutMessageStore.Store(request.Client, user);
        if (stored.IsError)
        {
            return CreateEndSessionResult(true, stored.ErrorCode, stored.ErrorDescription);
        }

        // Everything later steps need is gathered before SignOutAsync below. SubjectId is null
        // when the user has no "sub" claim.
        var data = new SamlIterativeSloData
        {
            LogoutId = stored.LogoutId,
            RequestingServiceProviderId = request.EntityId,
            SubjectId = user.FindFirst("sub")?.Value,
            ServiceProviderIds = (await userSessionService.GetServiceProviders()).Where(x => x != request.EntityId).ToList(),
            RequestKey = await persistedGrantService.StoreRequest(request)
        };
        // Trims data.ServiceProviderIds in place before the count is logged and iteration starts.
        await iterativeSloService.RemoveNonSamlServiceProviders(data);

        // The user is signed out of the identity provider at once; the other service providers follow.
        if (user.Identity?.IsAuthenticated == true)
        {
            await context.SignOutAsync();
        }

        logger.LogDebug("SAML logout requested by {entityId}; {count} other service provider(s) to sign out", request.EntityId, data.ServiceProviderIds.Count());
        return await Continue(data);
    }

    private async Task<ISamlEndpointResult> Continue(SamlIterativeSloData data)
    {
        // A redirect or post message addresses the next service provider; anything else means none
        // is left.
        var next = await iterativeSloService.NextRequest(data);
        if (next is GeneratedRedirectMessage redirect)
        {
            // The generated query string is appended after "?" to the message's Destination.
            return new SamlRedirectResult(redirect.Message.Destination + "?" + redirect.QueryString);
        }

        if (next is GeneratedPostMessage post)
        {
            return new SamlHtmlResult(post.FormPostHtml);
        }

        // Without a request key nobody awaits a LogoutResponse, so the answer is 200 with an empty
        // body.
        if (data.RequestKey == null)
        {
            return new SamlStatusCodeResult(HttpStatusCode.OK);
        }

        // Every other service provider is done: answer the one that asked.
        var request = await persistedGrantService.GetRequest(data.RequestKey);
        // Removed before the null check, so each stored request is answered at most once. A later
        // response for the same logout gets the expired error.
        await persistedGrantService.RemoveRequest(data.RequestKey);
        if (request?.ResponseDestination == null)
        {
            return CreateEndSessionResult(true, "Invalid SAML Request", "The logout request has expired");
        }

        // Only HTTP-Redirect is matched here; every other binding is answered with an HTML POST
        // form.
        if (request.ResponseDestination.Binding == SamlBindings.HttpRedirect)
        {
            var response = await generator.CreateRedirectBindingResponse(request, pathConfiguration.IssuerUri);
            return new SamlRedirectResult(request.ResponseDestination.Location + "?" + response.QueryString);
        }

        var postResponse = await generator.CreatePostBindingResponse(request, pathConfiguration.IssuerUri);
        return new SamlHtmlResult(postResponse.FormPostHtml);
    }
}
