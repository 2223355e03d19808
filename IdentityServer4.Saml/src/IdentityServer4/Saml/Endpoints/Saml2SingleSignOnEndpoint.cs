using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using IdentityServer4.Configuration;
using IdentityServer4.Extensions;
using IdentityServer4.Hosting;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Endpoints.Results;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Generators.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Logging;

namespace IdentityServer4.Saml.Endpoints
{
    /// <summary>
    /// The SSO endpoint (.../saml/sso): validates an AuthnRequest; a user who must sign in is sent
    /// to the login page with a return URL (.../saml/sso/login?requestId=...) under which the request
    /// is kept; a signed-in, active user gets the Response at the service provider's ACS.
    /// </summary>
    internal class Saml2SingleSignOnEndpoint : IEndpointHandler
    {
        private readonly IUserSession userSession;
        private readonly ISaml2SingleSignOnRequestValidator validator;
        private readonly ISaml2SingleSignOnInteractionGenerator interactionGenerator;
        private readonly ISaml2SingleSignOnResponseGenerator responseGenerator;
        private readonly ISamlPersistedGrantService persistedGrantService;
        private readonly IdentityServerOptions identityServerOptions;
        private readonly SamlIdpOptions options;
        private readonly ILogger<Saml2SingleSignOnEndpoint> logger;

        public Saml2SingleSignOnEndpoint(IUserSession userSession, ISaml2SingleSignOnRequestValidator validator,
            ISaml2SingleSignOnInteractionGenerator interactionGenerator, ISaml2SingleSignOnResponseGenerator responseGenerator,
            ISamlPersistedGrantService persistedGrantService, IdentityServerOptions identityServerOptions, SamlIdpOptions options,
            ILogger<Saml2SingleSignOnEndpoint> logger)
        {
            this.userSession = userSession ?? throw new ArgumentNullException(nameof(userSession));
            this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
            this.interactionGenerator = interactionGenerator ?? throw new ArgumentNullException(nameof(interactionGenerator));
            this.responseGenerator = responseGenerator ?? throw new ArgumentNullException(nameof(responseGenerator));
            this.persistedGrantService = persistedGrantService ?? throw new ArgumentNullException(nameof(persistedGrantService));
            this.identityServerOptions = identityServerOptions ?? throw new ArgumentNullException(nameof(identityServerOptions));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<IEndpointResult> ProcessAsync(HttpContext context)
        {
            NameValueCollection parameters;
            string binding;
            string rawUrl;

            // The login return URL comes back here, and the request is read from storage, not from
            // the browser.
            if (context.Request.Path.Value?.EndsWith("sso/login", StringComparison.Ordinal) == true)
            {
                // Back from login: the kept request is validated again, now for the signed-in user.
                string requestId = context.Request.Query[options.UserInteraction.RequestIdParameter];
                // requestId is the key StoreRequest returned before login.
                var stored = await persistedGrantService.GetRequest(requestId);
                if (stored == null)
                {
                    return new SamlStatusCodeResult(StatusCodes.Status400BadRequest, "Unknown or expired SAML request");
                }

                (parameters, binding, rawUrl) = (stored.Raw, stored.BindingType, stored.RawUrl);
            }
            else
            {
                var message = await SamlEndpointRequest.ReadMessage(context);
                if (message == null)
                {
                    return new SamlStatusCodeResult(StatusCodes.Status405MethodNotAllowed);
                }

                (parameters, binding, rawUrl) = (message.Value.Parameters, message.Value.Binding, context.Request.GetEncodedUrl());
            }

            // Validation sees the current user, so a request kept before login is checked again
            // for whoever signed in.
            var user = await userSession.GetUserAsync();
            var issuer = context.GetIdentityServerIssuerUri();
            var result = await validator.ValidateAsync(parameters, binding, rawUrl, SamlEndpointRequest.GetBaseUrl(context), issuer, user);
            if (result.IsError)
            {
                return new SamlStatusCodeResult(StatusCodes.Status400BadRequest, $"{result.Error}: {result.ErrorDescription}");
            }

            var request = result.ValidatedMessage;
            // Decides whether the user must sign in first.
            var interaction = await interactionGenerator.ProcessInteractionAsync(request);
            if (interaction.IsLogin)
            {
                // Only a validated request is kept; its key comes back on the login return URL.
                var key = await persistedGrantService.StoreRequest(request);
                // For example, base path /is and SamlEndpoint "saml" give
                // /is/saml/sso/login?{RequestIdParameter}=key.
                var returnUrl = (context.GetIdentityServerBasePath().EnsureTrailingSlash() + options.SamlEndpoint.EnsureTrailingSlash() + "sso/login")
                    .AddQueryString(options.UserInteraction.RequestIdParameter, key);
                var loginUrl = identityServerOptions.UserInteraction.LoginUrl
                    .AddQueryString(identityServerOptions.UserInteraction.LoginReturnUrlParameter, returnUrl);
                logger.LogDebug("Redirecting to login for SAML request of {entityId}", request.EntityId);
                return new SamlRedirectResult(loginUrl);
            }

            // The service provider joins the session's client list, which the logout endpoint
            // later reads for ClientIds.
            await userSession.AddClientIdAsync(request.Client.ClientId);

            // The Response follows the binding of the response destination; any binding other than
            // redirect is posted.
            GeneratedMessage response = request.ResponseDestination.Binding == SamlEndpointRequest.RedirectBinding
                ? await responseGenerator.CreateRedirectBindingResponseAsync(request, issuer)
                : await responseGenerator.CreatePostBindingResponseAsync(request, issuer);
            return new SamlMessageResult(response, request.ResponseDestination.Location);
        }
    }
}
