/*
 * Runs the service provider side of SAML 2.0 sign-in and sign-out inside the ASP.NET Core remote
 * authentication pipeline. HandleRequestAsync routes each request: the metadata path returns
 * generated SP metadata, the signed-out callback path validates a logout response, and other
 * requests go to the base handler, which calls HandleRemoteAuthenticateAsync on the callback path.
 * Challenge and sign-out build a request with a generator from a factory and send it as an
 * auto-post form or a redirect, depending on the IdP endpoint's binding. Each also stores the
 * message id, relay state and properties as a protected correlation value. The returning response
 * is validated and then matched against that value before a ticket is issued or the sign-out
 * redirect happens.
 */
using System;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.Encodings.Web;
using IdentityServer4.Saml.Services.Interfaces;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Net.Http.Headers;
using IdentityServer4.Saml.Extensions;
using Microsoft.IdentityModel.Logging;
using Cydetra.AspNetCore.Authentication.Saml2p.Cookies;
using Cydetra.AspNetCore.Authentication.Saml2p.Factories;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Generators.Models;
using IdentityServer4.Saml.Models;
using IdentityServer4.Extensions;
using IdentityServer4.Saml.Exceptions;
using IdentityServer4.Saml.Hosting;
using IdentityServer4.Saml.Validation.Models;
using Cydetra.IdentityModel.Metadata;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    /// <summary>
    /// This is a re-write of the default Saml Authentication Handler
    /// </summary>
    public class Saml2pAuthenticationHandler : RemoteAuthenticationHandler<Saml2pAuthenticationOptions>, IAuthenticationSignOutHandler
    {
        /// <summary>
        /// Each factory's Create is called with Options.GetSamlSpOptions() at the point of use, so
        /// generators and validators are built from the options in effect for that request.
        /// </summary>
        private readonly ISamlFactory<IServiceProviderMetadataGenerator> metadataGeneratorFactory;
        private readonly ISamlFactory<ISaml2SingleSignOnRequestGenerator> signOnRequestGeneratorFactory;
        private readonly ISamlFactory<ISaml2SingleLogoutRequestGenerator> logoutRequestGeneratorFactory;
        private readonly ISamlFactory<ISaml2SingleSignOnResponseValidator> signOnResponseValidatorFactory;
        private readonly ISamlFactory<ISaml2SingleLogoutSPResponseValidator> logoutResponseSPValidatorFactory;
        /// <summary>
        /// Used only with the purpose string "saml2p", both to protect correlation data and to
        /// unprotect it; the two purposes must stay identical or every returning response fails to
        /// decrypt.
        /// </summary>
        private readonly IDataProtectionProvider dataProtectionProvider;
        /// <summary>
        /// Writes the protected correlation value onto the outgoing response and reads it back from
        /// the incoming request, which links a request to its later SAML response.
        /// </summary>
        private readonly ISamlCorrelationStore correlationStore;
        /// <summary>
        /// Consulted only for IdP-initiated responses, which have no correlation value to consume.
        /// </summary>
        private readonly IReplayDetectionService replayDetectionService;
        /// <summary>
        /// Holds the license-verified flag between requests.
        /// </summary>
        private readonly IMemoryCache cache;
        /// <summary>
        /// Null until UpdateIdpOptions fills it, then reused for the rest of this handler instance;
        /// HandleSignOutAsync resolves its own local copy instead.
        /// </summary>
        private IdpOptions idpOptions;

        /// <summary>
        /// Every dependency is null-checked and stored; options, logger, encoder and clock go to
        /// the base remote handler.
        /// </summary>
        public Saml2pAuthenticationHandler(
            ISamlFactory<IServiceProviderMetadataGenerator> metadataGeneratorFactory,
            ISamlFactory<ISaml2SingleSignOnRequestGenerator> signOnRequestGeneratorFactory,
            ISamlFactory<ISaml2SingleLogoutRequestGenerator> logoutRequestGeneratorFactory,
            ISamlFactory<ISaml2SingleSignOnResponseValidator> signOnResponseValidatorFactory,
            ISamlFactory<ISaml2SingleLogoutSPResponseValidator> logoutResponseValidatorFactory,
            IDataProtectionProvider dataProtectionProvider,
            ISamlCorrelationStore correlationStore,
            IReplayDetectionService replayDetectionService,
            IMemoryCache cache,
            IOptionsMonitor<Saml2pAuthenticationOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock) : base(options, logger, encoder, clock)
        {
            this.metadataGeneratorFactory = metadataGeneratorFactory ?? throw new ArgumentNullException(nameof(metadataGeneratorFactory));
            this.signOnRequestGeneratorFactory = signOnRequestGeneratorFactory ?? throw new ArgumentNullException(nameof(signOnRequestGeneratorFactory));
            this.logoutRequestGeneratorFactory = logoutRequestGeneratorFactory ?? throw new ArgumentNullException(nameof(logoutRequestGeneratorFactory));
            this.signOnResponseValidatorFactory = signOnResponseValidatorFactory ?? throw new ArgumentNullException(nameof(signOnResponseValidatorFactory));
            this.logoutResponseSPValidatorFactory = logoutResponseValidatorFactory ?? throw new ArgumentNullException(nameof(logoutResponseValidatorFactory));
            this.dataProtectionProvider = dataProtectionProvider ?? throw new ArgumentNullException(nameof(dataProtectionProvider));
            this.correlationStore = correlationStore ?? throw new ArgumentNullException(nameof(correlationStore));
            this.replayDetectionService = replayDetectionService ?? throw new ArgumentNullException(nameof(replayDetectionService));
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        /// <summary>
        /// Returning true ends the request here; the checks run in order, so the metadata path wins
        /// over the sign-out paths if they overlap.
        /// </summary>
        public override async Task<bool> HandleRequestAsync()
        {
            #region Verify License Key
            // Verification runs only when the cache lacks a true flag under this key. If
            // VerifyLicenseKey returns, the flag is cached for 12 hours with NeverRemove priority,
            // so verification repeats at most every 12 hours per process; if it throws, nothing is
            // cached and the next request checks again.
            if (!cache.TryGetValue("b4062be02db9478a78ad988e87aa9b7e", out var licenseKeyValidated) || !(bool)licenseKeyValidated)
            {
                LicensingService.VerifyLicenseKey(Options.Licensee, Options.LicenseKey);
                cache.Set("b4062be02db9478a78ad988e87aa9b7e", true, new MemoryCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromHours(12)).SetPriority(CacheItemPriority.NeverRemove));
            }
            #endregion

            // Answered for any HTTP method, before the sign-out paths are checked.
            if (Request.Path == Options.ServiceProviderOptions.MetadataPath)
            {
                return await HandleMetadataAsync();
            }
            if (Options.RemoteSignOutPath.HasValue && Options.RemoteSignOutPath == Request.Path)
            {
                throw new NotImplementedException();
            }
            // HasValue keeps an unset callback path from matching the request.
            if (Options.SignedOutCallbackPath.HasValue && Options.SignedOutCallbackPath == Request.Path)
            {
                return await HandleSignOutAsync();
            }
            // The base class compares the path with CallbackPath and, on a match, calls
            // HandleRemoteAuthenticateAsync and signs in the resulting ticket.
            return await base.HandleRequestAsync();
        }

        /// <summary>
        /// Generates the entity descriptor from the current SP options and writes it as XML with
        /// the SAML metadata media type; returning true stops later middleware from running.
        /// </summary>
        private async Task<bool> HandleMetadataAsync()
        {
            var metadataGenerator = this.metadataGeneratorFactory.Create(Options.GetSamlSpOptions());
            var entityDescriptor = await metadataGenerator.GenerateMetadata();

            Response.ContentType = "application/samlmetadata+xml";
            await Response.WriteAsync(entityDescriptor.ToMetadata());

            return true;
        }

        protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            // Defaults the return address to the page that triggered the challenge, so the user
            // comes back there after sign-in.
            if (String.IsNullOrEmpty(properties.RedirectUri))
            {
                properties.RedirectUri = CurrentUri;
            }

            Logger.LogInformation("Entering SAML2P signin handler");

            // Must run before idpOptions is read below.
            await UpdateIdpOptions();

            // The binding of the IdP's single sign-on endpoint decides whether the request goes
            // out as a self-posting HTML form or as query parameters on a redirect.
            if (idpOptions.SingleSignOnEndpoint.BindingType == SamlBindingTypes.HttpPost)
            {
                // The generator builds the authentication request for the IdP endpoint, tagged
                // with this SP's entity id, and returns the message, its relay state and the form
                // HTML.
                var bindingResult = await this.signOnRequestGeneratorFactory.Create(Options.GetSamlSpOptions()).CreatePostBindingRequestAsync(
                    new EntityId(Options.ServiceProviderOptions.EntityId),
                    idpOptions.SingleSignOnEndpoint.Endpoint);

                // Store Correlation Data for Response 
                StoreCorrelationData(bindingResult.Message.Id.Value, bindingResult.RelayState, properties);

                // Access Post Binding URL and return action for signon request, which is an auto-post form 
                var responseBytes = Encoding.UTF8.GetBytes(bindingResult.FormPostHtml);

                // The length is the byte count of the UTF-8 encoding, not the string length; a
                // form with one two-byte character among 100 ASCII ones is 102 bytes.
                Response.ContentLength = responseBytes.Length;
                Response.ContentType = "text/html;charset=UTF-8";

                // The form carries a one-time request id, so browsers and proxies are told not to
                // cache it.
                Response.Headers[HeaderNames.CacheControl] = "no-cache";
                Response.Headers[HeaderNames.Pragma] = "no-cache";
                Response.Headers[HeaderNames.Expires] = "-1";

                // Writing the body starts the response, so the correlation cookie and headers
                // above must already be set.
                await this.Response.Body.WriteAsync(responseBytes, 0, responseBytes.Length);
            }
            else if (idpOptions.SingleSignOnEndpoint.BindingType == SamlBindingTypes.HttpRedirect)
            {
                // Same as the POST case, but the result carries an encoded query string instead of
                // a form.
                var bindingResult = await this.signOnRequestGeneratorFactory.Create(Options.GetSamlSpOptions()).CreateRedirectBindingRequestAsync(
                    new EntityId(Options.ServiceProviderOptions.EntityId),
                    idpOptions.SingleSignOnEndpoint.Endpoint);

                StoreCorrelationData(bindingResult.Message.Id.Value, bindingResult.RelayState, properties);

                Response.SetNoCache();
                Response.SetNoCache();
                // Strips a trailing slash before adding the query, so an endpoint ending in
                // "/sso/" becomes "/sso?" followed by the SAML parameters; false gives a temporary
                // redirect.
                this.Response.Redirect(idpOptions.SingleSignOnEndpoint.Endpoint.OriginalString.RemoveTrailingSlash() + "?" + bindingResult.QueryString, false);
            }
            else
            {
                throw new NotImplementedException("An unsupported binding type has been configured");
            }
        }

        /// <summary>
        /// GET means the redirect binding, read from the query string; a POST with form content
        /// means the POST binding, read from the form. Any other request yields two nulls, which
        /// callers must check before using either value.
        /// </summary>
        private void ExtractBindingTypeAndParameters(
            out string bindingType,
            out NameValueCollection parameters)
        {
            if (Request.Method == "GET")
            {
                bindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";
                parameters = Request.Query.AsNameValueCollection();
            }
            else if (String.Equals(Request.Method, "POST", StringComparison.OrdinalIgnoreCase)
                && Request.HasFormContentType
                && Request.Body.CanRead)
            {
                bindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
                parameters = Request.Form.AsNameValueCollection();
            }
            else
            {
                bindingType = null;
                parameters = null;
                Logger.LogWarning("Unsupported SAML response type.");
            }
        }

        /// <summary>
        /// Runs on the callback path, where the IdP returns its sign-in response; any exception
        /// becomes a failed result in the catch below.
        /// </summary>
        protected override async Task<HandleRequestResult> HandleRemoteAuthenticateAsync()
        {
            Logger.LogInformation("Entering SAML2P authentication handler");

            try
            {
                await UpdateIdpOptions();

                // Both outputs are null together, so the check below covers every unsupported
                // request.
                ExtractBindingTypeAndParameters(out var bindingType, out var parameters);
                if (bindingType == null || parameters == null)
                {
                    return HandleRequestResult.Fail("Unsupported SAML response type");
                }

                // No expected InResponseTo is passed, so the validator does not bind the response
                // to a request; that match is made further down against the correlation value. The
                // audience must be this SP's entity id, and the IdP is described by
                // GetIdentityProvider.
                var result = await this.signOnResponseValidatorFactory.Create(Options.GetSamlSpOptions()).ValidateAsync(
                    requestParameters: parameters,
                    bindingType: bindingType,
                    expectedInResponseToId: null,
                    url: this.Request.GetEncodedUrl(),
                    expectedAudience: Options.ServiceProviderOptions.EntityId,
                    identityProvider: GetIdentityProvider());

                if (result.IsError)
                {
                    // SkipHandler lets the request continue down the pipeline, so another scheme
                    // sharing the callback path can try it.
                    if (Options.SkipUnrecognizedRequests)
                    {
                        // Not for us?
                        Logger.LogInformation("Skipping SAML request for scheme " + Scheme.Name);
                        return HandleRequestResult.SkipHandler();
                    }

                    return HandleRequestResult.Fail(result.ErrorDescription);
                }

                // A successful validation is taken to carry a Saml2Response.
                var samlResponse = (Saml2Response)result.ValidatedMessage.Message;

                // Null means no SP-initiated request is pending for this browser, either because
                // none was sent or because the stored value is gone.
                var messageId = await correlationStore.Get(this.Request);

                // Without IdP-initiated SSO a missing value is always a failure; a response with
                // no InResponseTo is reported as unsolicited, one with InResponseTo as an expired
                // sign-in.
                if (messageId == null && !Options.AllowIdpInitiatedSso)
                {
                    if (samlResponse.InResponseTo?.Value == null)
                    {
                        return HandleRequestResult.Fail("IdP-initiated response received but IdP-initiated SSO is not enabled");
                    }

                    return HandleRequestResult.Fail("Sign in request expired");
                }

                AuthenticationProperties authenticationProperties;

                // An IdP-initiated response must not answer a request, and since no cookie is
                // consumed, its id is checked against the replay service to stop it being used
                // twice.
                if (messageId == null && Options.AllowIdpInitiatedSso)
                {
                    if (samlResponse.InResponseTo?.Value != null)
                    {
                        return HandleRequestResult.Fail("SP-initiated response received using IdP-initiated flow");
                    }

                    if (await this.replayDetectionService.IsReplayed(samlResponse.Id.Value))
                    {
                        Logger.LogError("IdP-initiated response has been replayed");
                        return HandleRequestResult.Fail("IdP-initiated response has been replayed");
                    }

                    // There are no stored properties here, so the user is sent to the configured
                    // completion path.
                    authenticationProperties = new AuthenticationProperties
                    {
                        RedirectUri = Options.IdPInitiatedSsoCompletionPath
                    };
                }
                else
                {
                    // The value was base64url-encoded and protected in StoreCorrelationData;
                    // altered or foreign data makes Unprotect throw, which the catch reports as a
                    // failure.
                    var data = this.dataProtectionProvider.CreateProtector("saml2p").Unprotect(Base64UrlTextEncoder.Decode(messageId));

                    var correlationMessage = new Saml2pRequestCorrelationMessage(data);

                    // The response must answer the exact request id stored at challenge time; the
                    // stored value is removed on this failure, as on the two outcomes below.
                    if (correlationMessage.MessageId != samlResponse?.InResponseTo?.Value)
                    {
                        await correlationStore.Remove(Response);
                        return HandleRequestResult.Fail("Invalid InResponseTo value");
                    }

                    // Relay state must also match what was stored with the request.
                    if (correlationMessage.RelayState != result.ValidatedMessage.RelayState)
                    {
                        // Remove cookie.
                        await correlationStore.Remove(Response);
                        return HandleRequestResult.Fail("Invalid RelayState value");
                    }

                    // Remove cookie.
                    await correlationStore.Remove(Response);
                    // Restores the properties given at challenge time, including the RedirectUri
                    // set there.
                    authenticationProperties = correlationMessage.AuthenticationProperties;
                }

                // Claims come from the validated subject; the identity's authentication type and
                // the ticket both use the scheme name.
                return HandleRequestResult.Success(
                    new AuthenticationTicket(
                        new ClaimsPrincipal(new ClaimsIdentity(result.ValidatedMessage.Subject.Claims, Scheme.Name)),
                        authenticationProperties, Scheme.Name));
            }
            catch (Exception exception)
            {
                // A signature failure with a configuration manager present asks it to refresh IdP
                // metadata, so a later request can use updated certificates; this request still
                // fails.
                if (exception is SignatureValidationException && Options.IdentityProviderConfigurationManager != null)
                {
                    LogHelper.LogInformation("Requesting metadata refresh from IdentityProviderConfigurationManager");
                    Options.IdentityProviderConfigurationManager.RequestRefresh();
                }

                return HandleRequestResult.Fail(exception);
            }
        }

        /// <summary>
        /// A null properties object or empty RedirectUri falls back to "/" as the final
        /// destination.
        /// </summary>
        public async Task SignOutAsync(AuthenticationProperties properties)
        {
            if (properties == null)
            {
                properties = new AuthenticationProperties();
            }

            if (String.IsNullOrEmpty(properties.RedirectUri))
            {
                properties.RedirectUri = "/";
            }

            Logger.LogInformation("Entering SAML2P signout handler");

            // Without a signed-in user there is no IdP session to end, so only the local redirect
            // happens.
            if (!Context.User.IsAuthenticated())
            {
                Logger.LogInformation("No authenticated user. Redirecting to RedirectUri of " + properties.RedirectUri);
                Response.Redirect(properties.RedirectUri);
                return;
            }

            await UpdateIdpOptions();

            // No single logout endpoint means sign-out stays local.
            if (idpOptions.SingleLogoutEndpoint == null)
            {
                Logger.LogInformation("SLO Endpoint not configured. Redirecting to RedirectUri of " + properties.RedirectUri);
                Response.Redirect(properties.RedirectUri);
                return;
            }

            // Mirrors the challenge flow: build the logout request, store correlation data, then
            // send the self-posting form.
            if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpPost)
            {
                // Call All Logout 
                var bindingResult = await this.logoutRequestGeneratorFactory.Create(Options.GetSamlSpOptions()).CreatePostBindingRequestAsync(
                    new EntityId(Options.ServiceProviderOptions.EntityId),
                    idpOptions.SingleLogoutEndpoint.Endpoint
                );

                // Lets HandleSignOutAsync match the IdP's logout response to this request and
                // recover the RedirectUri.
                StoreCorrelationData(bindingResult.Message.Id.Value, bindingResult.RelayState, properties);

                // Access Post Binding URL and return action for logout request, which is an auto-post form 
                var responseBytes = Encoding.UTF8.GetBytes(bindingResult.FormPostHtml);

                Response.ContentLength = responseBytes.Length;
                Response.ContentType = "text/html;charset=UTF-8";

                Response.Headers[HeaderNames.CacheControl] = "no-cache";
                Response.Headers[HeaderNames.Pragma] = "no-cache";
                Response.Headers[HeaderNames.Expires] = "-1";

                // The correlation cookie and headers are set above because writing the body starts
                // the response.
                await this.Response.Body.WriteAsync(responseBytes, 0, responseBytes.Length);
                return;
            }

            // Same URL construction as the sign-in redirect: trailing slash removed, then "?" and
            // the encoded query.
            if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpRedirect)
            {
                // Call All Logout 
                var bindingResult = await logoutRequestGeneratorFactory.Create(Options.GetSamlSpOptions()).CreateRedirectBindingRequestAsync(
                    new EntityId(Options.ServiceProviderOptions.EntityId),
                    idpOptions.SingleLogoutEndpoint.Endpoint
                );

                StoreCorrelationData(bindingResult.Message.Id.Value, bindingResult.RelayState, properties);

                Response.SetNoCache();
                this.Response.Redirect(idpOptions.SingleLogoutEndpoint.Endpoint.OriginalString.RemoveTrailingSlash() + "?" + bindingResult.QueryString, false);
                return;
            }

            // Bindings other than POST and redirect throw.
            throw new NotImplementedException("An unsupported binding type has been configured");
        }

        /// <summary>
        /// Serializes request id, relay state and properties, protects them with the "saml2p"
        /// purpose, and base64url-encodes the bytes so the result is URL- and cookie-safe text.
        /// </summary>
        private void StoreCorrelationData(string id, string relayState, AuthenticationProperties properties)
        {
            var correlationMessage = new Saml2pRequestCorrelationMessage(
                id,
                relayState,
                properties
            );

            var correlationId = Base64UrlTextEncoder.Encode(
                this.dataProtectionProvider.CreateProtector("saml2p")
                    .Protect(correlationMessage.Serialize()));

            this.correlationStore.Add(Context.Response, correlationId);
        }

        /// <summary>
        /// Static IdentityProviderOptions take precedence over the configuration manager; the
        /// manager is queried with the request's abort token. If neither is configured, idpOptions
        /// stays null. Nothing is reassigned once set.
        /// </summary>
        private async Task UpdateIdpOptions()
        {
            if (idpOptions == null && Options.IdentityProviderOptions != null)
            {
                idpOptions = Options.IdentityProviderOptions;
            }
            else if (idpOptions == null && Options.IdentityProviderOptions == null && Options.IdentityProviderConfigurationManager != null)
            {
                idpOptions = await Options.IdentityProviderConfigurationManager.GetConfigurationAsync(Context.RequestAborted);
            }
        }

        /// <summary>
        /// Describes the IdP for validation with one sign-on service and one signing certificate,
        /// both from idpOptions, so responses signed with any other certificate fail validation.
        /// </summary>
        private IdentityProvider GetIdentityProvider()
        {
            return new IdentityProvider()
            {
                EntityId = idpOptions.EntityId,
                SingleSignOnService = new List<Service>()
                {
                    idpOptions.SingleSignOnEndpoint.ToService()
                },
                SigningCertificates = new List<System.Security.Cryptography.X509Certificates.X509Certificate2>()
                {
                    idpOptions.SigningCertificate
                }
            };
        }

        /// <summary>
        /// Validates the IdP's logout response on the signed-out callback path; returning false
        /// leaves the request unhandled, so it continues to later middleware.
        /// </summary>
        private async Task<bool> HandleSignOutAsync()
        {
            ExtractBindingTypeAndParameters(out var bindingType, out var parameters);

            // Scheme, host and path base of the current request, passed to the validator together
            // with the full encoded URL.
            var basePath = $"{Context.Request.Scheme}://{Context.Request.Host}{Context.Request.PathBase}";

            // A local copy that shadows the field; static options are used first, then the
            // configuration manager.
            var idpOptions = Options.IdentityProviderOptions;
            if (idpOptions == null)
            {
                idpOptions = await Options.IdentityProviderConfigurationManager.GetConfigurationAsync(default);
            }

            var idp = new IdentityProvider
            {
                EntityId = idpOptions.EntityId,
                SigningCertificates = { idpOptions.SigningCertificate },
                SingleSignOnService = { idpOptions.SingleSignOnEndpoint.ToService() }
            };

            // Checks the logout response against this IdP's entity id and signing certificate.
            var result = await logoutResponseSPValidatorFactory.Create(Options.GetSamlSpOptions()).ValidateAsync(
                parameters,
                bindingType,
                Context.Request.GetEncodedUrl(),
                basePath,
                idpOptions.EntityId,
                idp);

            if (result.IsError)
            {
                Logger.LogError("Logout Response validation failed: " + result.Error);
                return false;
            }

            var response = result.ValidatedMessage.Message as Saml2Response;

            #region Message Correlation

            // A logout response counts only if this browser holds the value stored by
            // SignOutAsync.
            var messageId = await correlationStore.Get(this.Request);
            if (messageId == null)
            {
                Logger.LogError("Logout Response received without a Correlation Cookie");
                return false;
            }

            var protector = this.dataProtectionProvider.CreateProtector("saml2p");
            var data = protector.Unprotect(Base64UrlTextEncoder.Decode(messageId));
            var correlationMessage = new Saml2pRequestCorrelationMessage(data);

            // The relay state and InResponseTo must both match the stored request, as in sign-in.
            if (correlationMessage.RelayState != result.ValidatedMessage.RelayState)
            {
                Logger.LogError("Logout Response RelayState does not match RelayState stored in Correlation Cookie");
                return false;
            }

            if (correlationMessage.MessageId != response?.InResponseTo.Value)
            {
                Logger.LogError("Logout Response InResponseTo value on request does not match stored UserId");
                return false;
            }
            #endregion

            Logger.LogInformation("Logout Response Validated");

            // The stored value is removed only after every check passes; failed checks above
            // return without removing it.
            await this.correlationStore.Remove(Response);

            // Sends the user to the RedirectUri given to SignOutAsync, which is "/" when none was
            // set there; with no stored RedirectUri the request still counts as handled.
            if (!String.IsNullOrEmpty(correlationMessage.AuthenticationProperties?.RedirectUri))
            {
                Response.Redirect(correlationMessage.AuthenticationProperties.RedirectUri);
            }

            return true;
        }
    }
}
