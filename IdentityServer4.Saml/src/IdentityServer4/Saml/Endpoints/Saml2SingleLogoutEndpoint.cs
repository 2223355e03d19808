using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using IdentityServer4.Configuration;
using IdentityServer4.Extensions;
using IdentityServer4.Hosting;
using IdentityServer4.Models;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Endpoints.Results;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Generators.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Services;
using IdentityServer4.Stores;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Logging;

namespace IdentityServer4.Saml.Endpoints
{
    /// <summary>
    /// The SLO endpoint (.../saml/slo):
    /// - a service provider's LogoutRequest is validated and kept; the user goes to the identity
    ///   server's logout page with a logout message and the kept request's id;
    /// - .../slo/callback?logoutId=... is the logout page's frame: it signs the user out of the
    ///   session's other service providers (hidden frames);
    /// - .../slo/complete?requestId=... answers the service provider that asked with a LogoutResponse.
    /// </summary>
    internal class Saml2SingleLogoutEndpoint : IEndpointHandler
    {
        /// <summary>
        /// The CSP style hash is computed from this exact text, so the inline style and its hash
        /// always agree; change the style only here.
        /// </summary>
        private const string FrameStyle = "iframe{display:none;width:0;height:0;}";

        private readonly IUserSession userSession;
        private readonly ISaml2SingleLogoutRequestValidator validator;
        private readonly ISaml2SingleLogoutResponseGenerator responseGenerator;
        private readonly ISamlPersistedGrantService persistedGrantService;
        private readonly ISamlSignOutUrlGenerationService signOutUrlService;
        private readonly IMessageStore<LogoutMessage> logoutMessageStore;
        private readonly IdentityServerOptions identityServerOptions;
        private readonly SamlIdpOptions options;
        private readonly ILogger<Saml2SingleLogoutEndpoint> logger;

        public Saml2SingleLogoutEndpoint(IUserSession userSession, ISaml2SingleLogoutRequestValidator validator,
            ISaml2SingleLogoutResponseGenerator responseGenerator, ISamlPersistedGrantService persistedGrantService,
            ISamlSignOutUrlGenerationService signOutUrlService, IMessageStore<LogoutMessage> logoutMessageStore,
            IdentityServerOptions identityServerOptions, SamlIdpOptions options, ILogger<Saml2SingleLogoutEndpoint> logger)
        {
            this.userSession = userSession ?? throw new ArgumentNullException(nameof(userSession));
            this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
            this.responseGenerator = responseGenerator ?? throw new ArgumentNullException(nameof(responseGenerator));
            this.persistedGrantService = persistedGrantService ?? throw new ArgumentNullException(nameof(persistedGrantService));
            this.signOutUrlService = signOutUrlService ?? throw new ArgumentNullException(nameof(signOutUrlService));
            this.logoutMessageStore = logoutMessageStore ?? throw new ArgumentNullException(nameof(logoutMessageStore));
            this.identityServerOptions = identityServerOptions ?? throw new ArgumentNullException(nameof(identityServerOptions));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<IEndpointResult> ProcessAsync(HttpContext context)
        {
            // Sub-paths are told apart by suffix. Callback and complete are checked before a
            // message is read because neither carries a SAML message.
            var path = context.Request.Path.Value ?? string.Empty;
            if (path.EndsWith("slo/callback", StringComparison.Ordinal))
            {
                // logoutId comes from the frame URL on the logout page.
                return await SignOutFrames(context.Request.Query["logoutId"]);
            }

            if (path.EndsWith("slo/complete", StringComparison.Ordinal))
            {
                return await Complete(context, context.Request.Query[options.UserInteraction.RequestIdParameter]);
            }

            var message = await SamlEndpointRequest.ReadMessage(context);
            // No SAML message was found in the query or the form.
            if (message == null)
            {
                return new SamlStatusCodeResult(StatusCodes.Status405MethodNotAllowed);
            }

            // SubjectId stays null when there is no sub claim, and ClientIds is empty for a user
            // who is not signed in.
            var user = await userSession.GetUserAsync();
            var result = await validator.ValidateAsync(message.Value.Parameters, message.Value.Binding, context.Request.GetEncodedUrl(),
                SamlEndpointRequest.GetBaseUrl(context), context.GetIdentityServerIssuerUri(), user);
            if (result.IsError)
            {
                return new SamlStatusCodeResult(StatusCodes.Status400BadRequest, $"{result.Error}: {result.ErrorDescription}");
            }

            var request = result.ValidatedMessage;
            // The request is kept so the completion step can answer it after the logout page;
            // requestId is its storage key.
            var requestId = await persistedGrantService.StoreRequest(request);
            // Tells the logout page which service provider asked and which clients the session
            // used.
            var logoutId = await logoutMessageStore.WriteAsync(new Message<LogoutMessage>(new LogoutMessage
            {
                ClientId = request.EntityId,
                SubjectId = user?.FindFirst("sub")?.Value,
                SessionId = request.SessionId,
                ClientIds = user.IsAuthenticated() ? await userSession.GetClientListAsync() : Enumerable.Empty<string>()
            }, DateTime.UtcNow));

            // The logout page signs the user out (with the SAML frame for the other service
            // providers, ISamlInteractionService.GetSamlSignOutFrameUrl), then goes on to the
            // completion URL that ISamlInteractionService.GetLogoutCompletionUrl gives for requestId.
            logger.LogDebug("SAML logout requested by {entityId}", request.EntityId);
            // Both ids travel on the logout URL: logoutId for the logout page, and requestId for
            // the later completion step.
            return new SamlRedirectResult(identityServerOptions.UserInteraction.LogoutUrl
                .AddQueryString(identityServerOptions.UserInteraction.LogoutIdParameter, logoutId)
                .AddQueryString(options.UserInteraction.RequestIdParameter, requestId));
        }

        private async Task<IEndpointResult> SignOutFrames(string logoutId)
        {
            // Without logoutId no frames can be built.
            if (string.IsNullOrWhiteSpace(logoutId))
            {
                return new SamlStatusCodeResult(StatusCodes.Status400BadRequest, "logoutId is missing");
            }

            var requests = await signOutUrlService.GenerateSloUrls(logoutId);
            // A new nonce for each page; 16 random bytes give 24 base64 characters. Only a script
            // carrying it can pass the nonce-based CSP.
            var nonce = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            var html = new StringBuilder($"<!DOCTYPE html><html><head><style>{FrameStyle}</style></head><body>");
            foreach (var request in requests)
            {
                // Redirect-binding requests are URLs loaded directly. The others are form HTML
                // placed in srcdoc with a nonce script that submits the first form. HtmlEncode
                // keeps that markup inside the attribute.
                var frame = request.BindingType == SamlEndpointRequest.RedirectBinding
                    ? $"<iframe src=\"{WebUtility.HtmlEncode(request.Request)}\"></iframe>"
                    : $"<iframe srcdoc=\"{WebUtility.HtmlEncode(request.Request + $"<script nonce=\"{nonce}\">document.forms[0].submit()</script>")}\"></iframe>";
                html.Append(frame);
            }

            html.Append("</body></html>");
            // "sha256-" plus 44 base64 characters of the style's hash lets this inline style pass
            // the CSP.
            var hash = "sha256-" + Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(FrameStyle)));
            // Origins the CSP allows for frames. Null origins are dropped and duplicates collapse,
            // so two requests to one host give one entry.
            var frameSources = string.Join(" ", requests.Select(x => x.Origin).Where(x => x != null).Distinct());
            return new SamlHtmlResult(html.ToString(), response => response.AddSloCspHeaders(new CspOptions(), hash, frameSources, nonce));
        }

        private async Task<IEndpointResult> Complete(HttpContext context, string requestId)
        {
            // With no stored request, or one without a response destination, no LogoutResponse can
            // be sent, so the answer is 400.
            var stored = await persistedGrantService.GetRequest(requestId);
            if (stored?.ResponseDestination == null)
            {
                return new SamlStatusCodeResult(StatusCodes.Status400BadRequest, "Unknown or expired SAML logout request");
            }

            var issuer = context.GetIdentityServerIssuerUri();
            // The LogoutResponse uses the stored destination's binding; any binding other than
            // redirect is posted.
            GeneratedMessage response = stored.ResponseDestination.Binding == SamlEndpointRequest.RedirectBinding
                ? await responseGenerator.CreateRedirectBindingResponseAsync(stored, issuer)
                : await responseGenerator.CreatePostBindingResponseAsync(stored, issuer);
            return new SamlMessageResult(response, stored.ResponseDestination.Location);
        }
    }
}
