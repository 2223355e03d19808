/*
 * Runs the SAML 2.0 service-provider side of ASP.NET Core remote authentication. It serves SP
 * metadata, sends AuthnRequests over the POST, Redirect or Artifact binding, and validates the
 * IdP's reply into a claims principal. It also runs single logout in both directions and answers
 * inbound SOAP ArtifactResolve calls. Each outbound request is saved in the correlation store with
 * its ID, RelayState and AuthenticationProperties. The inbound reply's InResponseTo is read before
 * validation to look that entry up, and the entry is removed once used. IdP settings are loaded
 * lazily into the idpOptions field by UpdateIdpOptions, and the methods that read that field, or
 * call GetIdentityProvider, depend on it having already run in the same request.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Logging;
using Cydetra.AspNetCore.Authentication.Saml2p.Factories;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Hosting;
using Cydetra.Saml.Logging;
using Cydetra.Saml.Models;
using Cydetra.Saml.Parsers;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    /// <summary>
    /// Deriving from RemoteAuthenticationHandler means the base class matches CallbackPath and
    /// calls HandleRemoteAuthenticateAsync. On success, the base signs the ticket into the
    /// SignInScheme and redirects to its RedirectUri. Implementing IAuthenticationSignOutHandler
    /// routes the application's sign-out calls for this scheme to SignOutAsync.
    /// </summary>
    public class Saml2pAuthenticationHandler : RemoteAuthenticationHandler<Saml2pAuthenticationOptions>, IAuthenticationSignOutHandler
    {
        /// <summary>
        /// Each factory is asked for a fresh generator or validator per use, built from
        /// SamlSpOptions that Options derives. The options are derived from the current
        /// AuthenticationProperties where those exist, and from null otherwise.
        /// </summary>
        private readonly ISamlFactory<IServiceProviderMetadataGenerator> metadataGeneratorFactory;
        private readonly ISamlFactory<ISamlSingleSignOnRequestGenerator> signOnRequestGeneratorFactory;
        private readonly ISamlFactory<ISamlSingleLogoutRequestGenerator> logoutRequestGeneratorFactory;
        private readonly ISamlFactory<ISamlSingleLogoutResponseGenerator> logoutResponseGeneratorFactory;
        private readonly ISamlFactory<ISamlArtifactResolutionRequestGenerator> artifactResolutionGeneratorFactory;
        private readonly ISamlFactory<ISamlSingleSignOnResponseValidator> signOnResponseValidatorFactory;
        private readonly ISamlFactory<ISamlSingleLogoutSpResponseValidator> logoutResponseValidatorFactory;
        private readonly ISamlFactory<ISamlSingleLogoutSpRequestValidator> logoutRequestSpValidatorFactory;
        private readonly ISamlFactory<ISamlArtifactResolveValidator> artifactResolveValidatorFactory;
        private readonly ISamlFactory<ISamlArtifactResponseGenerator> artifactResponseGeneratorFactory;
        private readonly ISamlFactory<ISamlArtifactResolveSpRequestValidator> artifactResolveRequestValidatorFactory;
        /// <summary>
        /// Sends the SOAP ArtifactResolve message over Options.Backchannel and returns the raw
        /// reply body as a string.
        /// </summary>
        private readonly ISoapRequestService soapRequestService;
        /// <summary>
        /// Holds one entry per outbound request, carrying its message ID, RelayState and
        /// AuthenticationProperties. Add is given the HTTP response and Get is given the request,
        /// both with Options.CorrelationCookie and the IdP entity ID.
        /// </summary>
        private readonly ISamlCorrelationStore correlationStore;
        /// <summary>
        /// Consulted only for unsolicited (IdP-initiated) responses. SP-initiated ones are made
        /// single-use by removing their correlation entry instead.
        /// </summary>
        private readonly IReplayDetectionService replayDetectionService;
        /// <summary>
        /// Decides whether a RelayState sent with an IdP-initiated response matches
        /// Options.AllowedIdpInitiatedRelayStates before it is kept.
        /// </summary>
        private readonly ISamlRelayStateValidator relayStateValidator;
        /// <summary>
        /// Flattens the query string (GET) or the form (POST) into a NameValueCollection, so every
        /// validator reads parameters the same way regardless of binding.
        /// </summary>
        private readonly ISamlNameValueCollectionConverter nameValueCollectionConverter;
        /// <summary>
        /// Holds only the cached outcome of the startup verification done in HandleRequestAsync.
        /// </summary>
        private readonly IMemoryCache cache;
        private readonly ISamlMetadataSerializer metadataSerializer;
        /// <summary>
        /// Pulls InResponseTo out of raw, still unvalidated XML so the matching correlation entry,
        /// and its properties, can be found before the full validation runs.
        /// </summary>
        private readonly ISamlInResponseToReader inResponseToReader;
        /// <summary>
        /// Stays null until UpdateIdpOptions runs. Once set, it is never replaced for the life of
        /// this handler instance.
        /// </summary>
        private IdpOptions idpOptions;

        /// <summary>
        /// The handler calls methods on the events which give the application control at certain points where processing is occurring. <br />
        /// If it is not provided a default instance is supplied which does nothing when the methods are called. 
        /// </summary>
        /// <param name="metadataGeneratorFactory"></param>
        /// <param name="signOnRequestGeneratorFactory"></param>
        /// <param name="logoutRequestGeneratorFactory"></param>
        /// <param name="logoutResponseGeneratorFactory"></param>
        /// <param name="artifactResolutionGeneratorFactory"></param>
        /// <param name="signOnResponseValidatorFactory"></param>
        /// <param name="logoutResponseValidatorFactory"></param>
        /// <param name="logoutRequestSpValidatorFactory"></param>
        /// <param name="artifactResolveValidatorFactory"></param>
        /// <param name="artifactResponseGeneratorFactory"></param>
        /// <param name="artifactResolveRequestValidatorFactory"></param>
        /// <param name="soapRequestService"></param>
        /// <param name="correlationStore"></param>
        /// <param name="replayDetectionService"></param>
        /// <param name="nameValueCollectionConverter"></param>
        /// <param name="cache"></param>
        /// <param name="options"></param>
        /// <param name="logger"></param>
        /// <param name="encoder"></param>
        /// <param name="relayStateValidator"></param>
        /// <param name="metadataSerializer"></param>
        /// <param name="inResponseToReader"></param>
        public Saml2pAuthenticationHandler(
            ISamlFactory<IServiceProviderMetadataGenerator> metadataGeneratorFactory,
            ISamlFactory<ISamlSingleSignOnRequestGenerator> signOnRequestGeneratorFactory,
            ISamlFactory<ISamlSingleLogoutRequestGenerator> logoutRequestGeneratorFactory,
            ISamlFactory<ISamlSingleLogoutResponseGenerator> logoutResponseGeneratorFactory,
            ISamlFactory<ISamlArtifactResolutionRequestGenerator> artifactResolutionGeneratorFactory,
            ISamlFactory<ISamlSingleSignOnResponseValidator> signOnResponseValidatorFactory,
            ISamlFactory<ISamlSingleLogoutSpResponseValidator> logoutResponseValidatorFactory,
            ISamlFactory<ISamlSingleLogoutSpRequestValidator> logoutRequestSpValidatorFactory,
            ISamlFactory<ISamlArtifactResolveValidator> artifactResolveValidatorFactory,
            ISamlFactory<ISamlArtifactResponseGenerator> artifactResponseGeneratorFactory,
            ISamlFactory<ISamlArtifactResolveSpRequestValidator> artifactResolveRequestValidatorFactory,
            ISoapRequestService soapRequestService,
            ISamlCorrelationStore correlationStore,
            IReplayDetectionService replayDetectionService,
            ISamlNameValueCollectionConverter nameValueCollectionConverter,
            IMemoryCache cache,
            IOptionsMonitor<Saml2pAuthenticationOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISamlRelayStateValidator relayStateValidator,
            ISamlMetadataSerializer metadataSerializer,
            ISamlInResponseToReader inResponseToReader)
            : base(options, logger, encoder)
        {
            // A null dependency fails here at construction instead of surfacing mid-request.
            this.metadataGeneratorFactory = metadataGeneratorFactory ?? throw new ArgumentNullException(nameof(metadataGeneratorFactory));
            this.signOnRequestGeneratorFactory = signOnRequestGeneratorFactory ?? throw new ArgumentNullException(nameof(signOnRequestGeneratorFactory));
            this.logoutRequestGeneratorFactory = logoutRequestGeneratorFactory ?? throw new ArgumentNullException(nameof(logoutRequestGeneratorFactory));
            this.logoutResponseGeneratorFactory = logoutResponseGeneratorFactory ?? throw new ArgumentNullException(nameof(logoutResponseGeneratorFactory));
            this.artifactResolutionGeneratorFactory = artifactResolutionGeneratorFactory ?? throw new ArgumentNullException(nameof(artifactResolutionGeneratorFactory));
            this.signOnResponseValidatorFactory = signOnResponseValidatorFactory ?? throw new ArgumentNullException(nameof(signOnResponseValidatorFactory));
            this.logoutResponseValidatorFactory = logoutResponseValidatorFactory ?? throw new ArgumentNullException(nameof(logoutResponseValidatorFactory));
            this.logoutRequestSpValidatorFactory = logoutRequestSpValidatorFactory ?? throw new ArgumentNullException(nameof(logoutRequestSpValidatorFactory));
            this.artifactResolveValidatorFactory = artifactResolveValidatorFactory ?? throw new ArgumentNullException(nameof(artifactResolveValidatorFactory));
            this.artifactResponseGeneratorFactory = artifactResponseGeneratorFactory ?? throw new ArgumentNullException(nameof(artifactResponseGeneratorFactory));
            this.artifactResolveRequestValidatorFactory = artifactResolveRequestValidatorFactory ?? throw new ArgumentNullException(nameof(artifactResolveRequestValidatorFactory));
            this.soapRequestService = soapRequestService ?? throw new ArgumentNullException(nameof(soapRequestService));
            this.correlationStore = correlationStore ?? throw new ArgumentNullException(nameof(correlationStore));
            this.replayDetectionService = replayDetectionService ?? throw new ArgumentNullException(nameof(replayDetectionService));
            this.nameValueCollectionConverter = nameValueCollectionConverter ?? throw new ArgumentNullException(nameof(nameValueCollectionConverter));
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
            this.relayStateValidator = relayStateValidator ?? throw new ArgumentNullException(nameof(relayStateValidator));
            this.metadataSerializer = metadataSerializer ?? throw new ArgumentNullException(nameof(metadataSerializer));
            this.inResponseToReader = inResponseToReader;
        }

        /// <summary>
        /// Returning true means this handler wrote the whole response and the pipeline stops. The
        /// checks run in order: metadata path, SLO callback, artifact resolution service, and
        /// finally the base callback-path handling.
        /// </summary>
        public override async Task<bool> HandleRequestAsync()
        {
            // Verification runs when the flag is absent or false, so on the first request and
            // again after each 12-hour absolute expiry. NeverRemove keeps memory pressure from
            // evicting the flag early. If VerifyLicenseKey throws, nothing is cached and the
            // exception propagates, so the next request tries again.
            if (!cache.TryGetValue("b49fe2ac4a5042e8a5acba854226992e", out var licenceCacheValue)
                || !(bool)licenceCacheValue)
            {
                LicensingService.VerifyLicenseKey(Options.Licensee, Options.LicenseKey);
                cache.Set("b49fe2ac4a5042e8a5acba854226992e", true, new MemoryCacheEntryOptions()
                    .SetAbsoluteExpiration(TimeSpan.FromHours(12)).SetPriority(CacheItemPriority.NeverRemove));
            }

            // PathString equality ignores case, so a different casing of the metadata path still
            // matches.
            if (Request.Path == Options.ServiceProviderOptions.MetadataPath)
            {
                return await HandleMetadata();
            }

            // SLO handling is only active when SignedOutCallbackPath has been set. Without it,
            // logout messages reach the base handler like any other request.
            if (Options.SignedOutCallbackPath.HasValue && Options.SignedOutCallbackPath == Request.Path)
            {
                return await HandleSignOutAsync();
            }

            // Artifact resolution is likewise opt-in through ArtifactResolutionService.
            if (Options.ArtifactResolutionService.HasValue && Options.ArtifactResolutionService == Request.Path)
            {
                return await HandleArtifactResolutionRequest();
            }

            // These two checks only log. The request still falls through to the base handler, so a
            // fixed path like this is not served unless it is configured explicitly.
            if (!Options.SignedOutCallbackPath.HasValue && Request.Path == "/saml/slo")
            {
                Logger.LogWarning($"In Cydetra.Saml v5.2, the default value for {nameof(Saml2pAuthenticationOptions.SignedOutCallbackPath)} was removed. If you are using SLO, you must explicitly set {nameof(Saml2pAuthenticationOptions.SignedOutCallbackPath)}.");
            }

            if (!Options.ArtifactResolutionService.HasValue && Request.Path == "/saml/ars")
            {
                Logger.LogWarning($"In Cydetra.Saml v5.2, the default value for {nameof(Saml2pAuthenticationOptions.ArtifactResolutionService)} was removed. If you are using HTTP-Artifact binding, you must explicitly set {nameof(Saml2pAuthenticationOptions.ArtifactResolutionService)}.");
            }

            // The base compares the path with CallbackPath and, on a match, calls
            // HandleRemoteAuthenticateAsync and then signs in or reports the failure.
            return await base.HandleRequestAsync();
        }

        /// <summary>
        /// Passing null properties yields the SP options with no per-challenge overrides. The
        /// serialized XML is written with the SAML metadata media type, and true ends the pipeline.
        /// </summary>
        internal async Task<bool> HandleMetadata()
        {
            SamlEntityDescriptor metadata = await metadataGeneratorFactory
                .Create(Options.GetSamlSpOptions(null))
                .GenerateMetadata();

            string metadataXml = await metadataSerializer.Serialize(metadata);
            Response.ContentType = "application/samlmetadata+xml";
            await Response.WriteAsync(metadataXml);
            return true;
        }

        /// <summary>
        /// Invoked when the application challenges this scheme. It resolves IdP settings, chooses a
        /// binding, generates an AuthnRequest, stores the correlation entry and writes either a
        /// self-posting form or a redirect.
        /// </summary>
        protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            if (properties == null) throw new ArgumentNullException(nameof(properties));

            // Save the original challenge URI so we can redirect back to it when we're done.
            if (string.IsNullOrEmpty(properties.RedirectUri))
            {
                // These properties travel inside the correlation entry and come back in
                // HandleRemoteAuthenticateAsync, so the user returns to the page that triggered
                // the challenge.
                properties.RedirectUri = CurrentUri;
            }

            Logger.LogInformation("Entering SAML signin handler");

            // Must run before idpOptions is read on the next line.
            await UpdateIdpOptions();

            // The IdP's configured SSO binding is the default, and a per-challenge parameter may
            // override it.
            SamlBindingTypes bindingType = idpOptions.SingleSignOnEndpoint.BindingType;

            // A caller can set Parameters[ChallengeBindingTypeKey] = SamlBindings.HttpRedirect to
            // force a redirect for one challenge. A value that is not a string becomes null
            // through "as string" and lands in the throwing default arm, as does any unknown
            // string.
            if (properties.Parameters.TryGetValue(SamlChallengeProperties.ChallengeBindingTypeKey, out var challengeBindingType))
            {
                bindingType = (challengeBindingType as string) switch
                {
                    SamlBindings.HttpPost => SamlBindingTypes.HttpPost,
                    SamlBindings.HttpRedirect => SamlBindingTypes.HttpRedirect,
                    SamlBindings.HttpArtifact => SamlBindingTypes.HttpArtifact,
                    _ => throw new SamlNotSupportedException("An unsupported binding type has been configured"),
                };
            }

            // All three branches generate the request against the IdP's SSO endpoint, and the
            // chosen SP options carry the challenge properties.
            if (bindingType == SamlBindingTypes.HttpPost)
            {
                GeneratedPostMessage message = await signOnRequestGeneratorFactory
                    .Create(Options.GetSamlSpOptions(properties))
                    .CreatePostBindingRequest(
                    new EntityId(Options.ServiceProviderOptions.EntityId),
                    idpOptions.SingleSignOnEndpoint.Endpoint);
                await GeneratePostBindingAuthnRequest(message, properties);
            }
            else if (bindingType == SamlBindingTypes.HttpRedirect)
            {
                GeneratedRedirectMessage message = await signOnRequestGeneratorFactory
                    .Create(Options.GetSamlSpOptions(properties))
                    .CreateRedirectBindingRequest(
                    new EntityId(Options.ServiceProviderOptions.EntityId),
                    idpOptions.SingleSignOnEndpoint.Endpoint);
                await GenerateRedirectBindingAuthnRequest(message, properties);
            }
            else if (bindingType == SamlBindingTypes.HttpArtifact)
            {
                // The artifact generator also receives the IdP entity ID. Its result is either a
                // POST or a Redirect message carrying the artifact, so it is checked for null or
                // error and then dispatched on its runtime type.
                GeneratedMessage message = await signOnRequestGeneratorFactory
                    .Create(Options.GetSamlSpOptions(properties))
                    .CreateArtifactBindingRequest(
                    new EntityId(Options.ServiceProviderOptions.EntityId),
                    new EntityId(idpOptions.EntityId),
                    idpOptions.SingleSignOnEndpoint.Endpoint);

                if (message is null || message.IsError)
                {
                    Logger.LogError($"Failed to create SAML request. Error: {message?.Error}, Description: {message?.ErrorDescription}");
                    throw new SamlMessageGeneratorException("Failed to create SAML request");
                }

                if (message is GeneratedPostMessage postMessage)
                {
                    await GeneratePostBindingAuthnRequest(postMessage, properties);
                }
                else if (message is GeneratedRedirectMessage redirectMessage)
                {
                    await GenerateRedirectBindingAuthnRequest(redirectMessage, properties);
                }
                else
                {
                    throw new SamlMessageGeneratorException("Unsupported generated artifact message type. " + message.Error);
                }
            }
            else
            {
                throw new SamlNotSupportedException("An unsupported binding type has been configured");
            }
        }

        /// <summary>
        /// The correlation entry is written through the response before any body bytes. Once the
        /// body starts, headers such as cookies can no longer be added.
        /// </summary>
        private async Task GeneratePostBindingAuthnRequest(GeneratedPostMessage request, AuthenticationProperties properties)
        {
            await correlationStore.Add(Context.Response,
                new SamlRequestCorrelationMessage(request.Message.Id.Value, request.RelayState, properties),
                Options.CorrelationCookie, new EntityId(idpOptions.EntityId));

            // Content-Length must be the UTF-8 byte count, not the string length: a two-byte
            // character such as "é" adds 2 to the length. The three headers stop browsers from
            // caching the auto-submitting form, and an Expires value of -1 is read as already
            // expired.
            byte[] buffer = Encoding.UTF8.GetBytes(request.FormPostHtml);
            Response.ContentLength = buffer.Length;
            Response.ContentType = "text/html;charset=UTF-8";
            Response.Headers[Microsoft.Net.Http.Headers.HeaderNames.CacheControl] = "no-cache";
            Response.Headers[Microsoft.Net.Http.Headers.HeaderNames.Pragma] = "no-cache";
            Response.Headers[Microsoft.Net.Http.Headers.HeaderNames.Expires] = "-1";
            await Response.Body.WriteAsync(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Stores correlation first, for the same header-ordering reason as the POST variant, and
        /// then redirects to the SSO endpoint with the generated query string.
        /// </summary>
        private async Task GenerateRedirectBindingAuthnRequest(GeneratedRedirectMessage request, AuthenticationProperties properties)
        {
            await correlationStore.Add(Context.Response,
                new SamlRequestCorrelationMessage(request.Message.Id.Value, request.RelayState, properties),
                Options.CorrelationCookie, new EntityId(idpOptions.EntityId));
            SetHttpRedirectResponse(idpOptions.SingleSignOnEndpoint.Endpoint, request.QueryString);
        }

        /// <summary>
        /// GET is treated as the Redirect binding with its data in the query string. A readable
        /// form POST is treated as the POST binding. Anything else leaves both outputs null and
        /// only logs a warning.
        /// </summary>
        private void ExtractBindingTypeAndParameters(out string bindingType, out NameValueCollection parameters)
        {
            if (Request.Method == HttpMethod.Get.Method)
            {
                bindingType = SamlBindings.HttpRedirect;
                parameters = nameValueCollectionConverter.Convert(Request.Query);
            }
            else if (string.Equals(Request.Method, HttpMethod.Post.Method, StringComparison.OrdinalIgnoreCase) && Request.HasFormContentType && Request.Body.CanRead)
            {
                bindingType = SamlBindings.HttpPost;
                parameters = nameValueCollectionConverter.Convert(Request.Form);
            }
            else
            {
                bindingType = null;
                parameters = null;
                Logger.LogWarning("Unsupported SAML response type.");
            }
        }

        /// <summary>
        /// Swaps a received SAMLart for the real message. It builds an ArtifactResolve, sends it to
        /// the IdP's artifact resolution endpoint over the back channel, and validates the reply
        /// against this IdP and the sent request's ID. The raw reply is then appended to the
        /// caller's collection under "ArtifactResponse", so this mutates parameters for the
        /// validators called afterwards.
        /// </summary>
        protected async Task<ValidatedSamlMessage> ExchangeSamlArtifact(NameValueCollection parameters)
        {
            if (idpOptions.ArtifactResolutionEndpoint == null)
            {
                throw new InvalidOperationException("IdP ARS Endpoint not configured");
            }

            // NameValueCollection.Get returns null when the key is absent. When a key repeats, it
            // returns the values joined by commas.
            string artifact = parameters.Get("SAMLart");

            if (artifact == null)
            {
                throw new SamlArtifactNotFoundException("The response did not contain a SAML Artifact");
            }

            GeneratedSoapMessage artifactResolutionRequest = await artifactResolutionGeneratorFactory
                .Create(Options.GetSamlSpOptions(null))
                .CreateArtifactResolveRequest(new EntityId(Options.ServiceProviderOptions.EntityId), artifact, idpOptions.ArtifactResolutionEndpoint.Endpoint);

            // An empty or whitespace reply from the IdP is treated as a failed resolution rather
            // than handed to the validator.
            string artifactResponse = await soapRequestService.SendRequest(artifactResolutionRequest, Options.Backchannel);

            if (string.IsNullOrWhiteSpace(artifactResponse))
            {
                throw new SamlArtifactResolveException("Artifact resolve failed");
            }

            // Passing the ArtifactResolve message ID lets the validator bind the reply to this
            // exact request.
            SamlValidationResult validationResult = await artifactResolveValidatorFactory
                .Create(Options.GetSamlSpOptions(null))
                .Validate(artifactResponse, GetIdentityProvider(), artifactResolutionRequest.Message.Id);

            if (validationResult.IsError)
            {
                throw new SamlArtifactResolveException("Artifact resolve failed: " + validationResult.Error);
            }

            // we need to attach the noted artifact response for further validation
            parameters.Add("ArtifactResponse", artifactResponse);

            // HandleRemoteAuthenticateAsync ignores this return value and relies on the appended
            // parameter. HandleSignOutArtifactResponse uses it to read the inner message type.
            return validationResult.ValidatedMessage;
        }

        /// <summary>
        /// Handles processing of incoming SAML messages.
        /// </summary>
        /// <returns></returns>
        protected override async Task<HandleRequestResult> HandleRemoteAuthenticateAsync()
        {
            // The order matters. Parameters are extracted, any artifact is exchanged, and
            // InResponseTo is read from the raw XML to find the correlation entry, so even a
            // failed validation can return the original properties. Only then does full validation
            // run, followed by either the IdP-initiated checks or the SP-initiated checks. Any
            // exception becomes a failure result.
            Logger.LogInformation("Entering SAML authentication handler");

            // Declared outside the try so the catch block can still return whatever properties
            // were correlated before the error.
            AuthenticationProperties authProperties = null;
            try
            {
                SamlRequestCorrelationMessage correlationMessage = null;
                await UpdateIdpOptions();

                // validate the response from the IdP
                ExtractBindingTypeAndParameters(out string bindingType, out NameValueCollection parameters);

                // After a successful exchange, parameters carries "ArtifactResponse". Marking the
                // binding as Artifact makes the validator read that entry instead of SAMLResponse.
                if (parameters.Get("SAMLart") != null)
                {
                    await ExchangeSamlArtifact(parameters);

                    // update binding type after successful artifact exchange
                    bindingType = SamlBindings.HttpArtifact;
                }

                // correlate to the request
                string inResponseTo = null;
                // SAMLResponse is base64-encoded, so it goes through the base64 reader.
                if (parameters.Get("SAMLResponse") != null)
                {
                    inResponseTo = await inResponseToReader.ReadFromBase64XmlStringAsync(parameters["SAMLResponse"]);
                }

                // ArtifactResponse is plain XML. Because it is read second, it wins if both
                // parameters are present.
                if (parameters.Get("ArtifactResponse") != null)
                {
                    inResponseTo = await inResponseToReader.ReadFromXmlStringAsync(parameters["ArtifactResponse"]);
                }

                // With no InResponseTo the response is unsolicited, so there is nothing to look up
                // and correlationMessage stays null.
                if (inResponseTo != null)
                {
                    correlationMessage = await correlationStore.Get(inResponseTo, Request, Options.CorrelationCookie, new EntityId(idpOptions.EntityId));
                }

                if (correlationMessage != null)
                {
                    authProperties = correlationMessage.AuthenticationProperties;
                }

                // This check comes after correlation, so the properties are already known, but it
                // does not attach them to the failure.
                if (bindingType == null || parameters == null)
                {
                    return HandleRequestResult.Fail("Unsupported SAML response type");
                }

                // Building SP options from the correlated properties applies any per-challenge
                // settings at validation time. Unsolicited responses use the defaults because
                // authProperties is null. The received URL goes in as the destination to check.
                SamlValidationResult result = await signOnResponseValidatorFactory
                    .Create(Options.GetSamlSpOptions(authProperties))
                    .Validate(parameters, bindingType, Request.GetEncodedUrl(), Options.ServiceProviderOptions.EntityId, GetIdentityProvider(), null);

                if (result.IsError)
                {
                    // SkipHandler makes the base return without handling, so another scheme that
                    // shares this callback path can try the same request.
                    if (Options.SkipUnrecognizedRequests)
                    {
                        Logger.LogInformation($"Skipping SAML request for scheme '{Scheme.Name}'");
                        return HandleRequestResult.SkipHandler();
                    }

                    return HandleRequestResult.Fail(result.Error, authProperties);
                }

                // The validator's message is cast directly. Any other message type throws here and
                // is turned into a failure by the catch block.
                SamlResponse samlResponse = (SamlResponse)result.ValidatedMessage.Message;

                // if we didn't correlate to a request then see if this is a valid & acceptable IdP initiated flow
                if (correlationMessage == null)
                {
                    // When IdP-initiated SSO is disabled, a response with no InResponseTo is
                    // rejected as unsolicited. One that has InResponseTo but no stored entry, for
                    // example because the correlation entry has expired or gone, is reported as an
                    // expired sign-in.
                    if (!Options.AllowIdpInitiatedSso)
                    {
                        if (samlResponse.InResponseTo?.Value == null)
                        {
                            return HandleRequestResult.Fail("IdP-initiated response received but IdP-initiated SSO is not enabled");
                        }

                        return HandleRequestResult.Fail("Sign in request expired");
                    }

                    // An unsolicited response has no challenge to return to, so the fixed
                    // completion path becomes the destination.
                    authProperties = new AuthenticationProperties { RedirectUri = Options.IdPInitiatedSsoCompletionPath };

                    // valid, but have we seen a relay state value?
                    if (!string.IsNullOrWhiteSpace(result.ValidatedMessage.RelayState))
                    {
                        // An accepted RelayState is exposed through Items["RelayState"]. A
                        // rejected one is dropped silently and sign-in continues. Add cannot hit a
                        // duplicate key because the properties were just created.
                        if (await relayStateValidator.Validate(result.ValidatedMessage.RelayState,
                            Options.AllowedIdpInitiatedRelayStates))
                        {
                            authProperties.Items.Add("RelayState", result.ValidatedMessage.RelayState);
                        }
                    }

                    // if we have a in_response_to value, then they based their IdP-initiated flow from an expired SP-initiated response, which is not allowed
                    if (samlResponse.InResponseTo?.Value != null)
                    {
                        // This check only comes after the RelayState is copied, so the failure
                        // still carries it. It also stops replay of an SP-initiated response whose
                        // correlation entry has already been removed. For example, a second post
                        // of a response with InResponseTo set finds no entry, arrives here and
                        // fails.
                        return HandleRequestResult.Fail("SP-initiated response received using IdP-initiated flow", authProperties);
                    }

                    // now we know there aren't any hacks in the url, we need to check for response replay attacks
                    if (await replayDetectionService.IsReplayed(samlResponse.Id.Value))
                    {
                        // Replay is checked by the response's own ID. Only the unsolicited path
                        // needs it, because SP-initiated entries are removed after use.
                        Logger.LogError("IdP-initiated response has been replayed");
                        return HandleRequestResult.Fail("IdP-initiated response has been replayed", authProperties);
                    }
                }
                else
                {
                    // The stored request ID is compared with the InResponseTo of the validated
                    // message, not just the pre-validation read. On a mismatch the entry is
                    // removed so it cannot be retried.
                    if (correlationMessage.MessageId != samlResponse?.InResponseTo?.Value)
                    {
                        // if the correlationMessage.Request parameters don't match, that's a paddlin'
                        await correlationStore.Remove(inResponseTo, Response, Options.CorrelationCookie, new EntityId(idpOptions.EntityId));
                        return HandleRequestResult.Fail("Invalid InResponseTo value", authProperties);
                    }

                    // RelayState must equal what was sent with the request. Two nulls count as
                    // equal.
                    if (correlationMessage.RelayState != result.ValidatedMessage.RelayState)
                    {
                        await correlationStore.Remove(inResponseTo, Response, Options.CorrelationCookie, new EntityId(idpOptions.EntityId));
                        return HandleRequestResult.Fail("Invalid RelayState value", authProperties);
                    }

                    // Logged in, don't need to request it again
                    await correlationStore.Remove(inResponseTo, Response, Options.CorrelationCookie, new EntityId(idpOptions.EntityId));
                }

                // The identity's authentication type is the scheme name. Properties are either the
                // correlated ones, carrying the original RedirectUri, or the IdP-initiated ones
                // built above.
                return HandleRequestResult.Success(new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity(result.ValidatedMessage.Subject.Claims, Scheme.Name)), authProperties, Scheme.Name));
            }
            catch (Exception exception)
            {
                // A signature failure can follow IdP key rotation, so the configuration manager is
                // asked to refresh, letting a later fetch return new certificates. This request
                // still fails, and idpOptions on this instance is not reloaded.
                if (exception is SignatureValidationException && Options.IdentityProviderConfigurationManager is not null)
                {
                    LogHelper.LogInformation("Requesting metadata refresh from IdentityProviderConfigurationManager");
                    Options.IdentityProviderConfigurationManager.RequestRefresh();
                }

                return HandleRequestResult.Fail(exception, authProperties);
            }
        }

        /// <summary>
        /// Redirect user to the identity provider for sign out.
        /// </summary>
        /// <param name="properties"></param>
        public async Task SignOutAsync(AuthenticationProperties properties)
        {
            // Sign-out works without caller properties by creating empty ones.
            if (properties == null)
            {
                properties = new AuthenticationProperties();
            }

            // A root fallback guarantees each early exit, and the final LogoutResponse, has
            // somewhere to send the user.
            if (string.IsNullOrEmpty(properties.RedirectUri))
            {
                properties.RedirectUri = "/";
            }

            Logger.LogInformation("Entering SAML signout handler");

            // Without an authenticated user there is no IdP session to end, so no SAML message is
            // generated at all.
            if (!Context.User.IsAuthenticated())
            {
                // No user is signed in so redirect back to the redirect URI
                Logger.LogInformation("No authenticated user. Redirecting to RedirectUri of " + properties.RedirectUri);
                Response.Redirect(properties.RedirectUri);
                return;
            }

            await UpdateIdpOptions();

            // An IdP without an SLO endpoint means sign-out is local only, and the user is simply
            // redirected.
            if (idpOptions.SingleLogoutEndpoint is null)
            {
                Logger.LogInformation("The 'IdentityProviderOptions.SingleLogoutEndpoint' is not configured. Redirecting to RedirectUri of " + properties.RedirectUri);
                Response.Redirect(properties.RedirectUri);
                return;
            }

            // The SP options built here carry the caller's properties. SignOutScheme is checked
            // before any request is generated, so a misconfiguration surfaces at the start of
            // sign-out.
            SamlSpOptions testSpOptions = Options.GetSamlSpOptions(properties);
            if (string.IsNullOrWhiteSpace(testSpOptions.SignOutScheme))
            {
                throw new InvalidOperationException("The 'SignOutScheme' is not configured.");
            }

            // the signout is a 2-part process -- send the signout request to the provider, then wait for their response

            // send the logout request to the provider
            GeneratedPostMessage request;

            // Each branch stores a correlation entry holding properties, so HandleSignOutResponse
            // can match the IdP's LogoutResponse and send the user to RedirectUri.
            if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpPost)
            {
                request = await logoutRequestGeneratorFactory
                .Create(testSpOptions)
                .CreatePostBindingRequest(new EntityId(Options.ServiceProviderOptions.EntityId), idpOptions.SingleLogoutEndpoint.Endpoint);

                await correlationStore.Add(Context.Response,
                    new SamlRequestCorrelationMessage(request.Message.Id.Value, request.RelayState, properties), Options.CorrelationCookie, new EntityId(idpOptions.EntityId));
                await SetHttpPostResponse(request);
            }
            else if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpRedirect)
            {
                GeneratedRedirectMessage redirectRequest = await logoutRequestGeneratorFactory
                .Create(testSpOptions)
                .CreateRedirectBindingRequest(new EntityId(Options.ServiceProviderOptions.EntityId), idpOptions.SingleLogoutEndpoint.Endpoint);

                await correlationStore.Add(Context.Response,
                    new SamlRequestCorrelationMessage(redirectRequest.Message.Id.Value, redirectRequest.RelayState, properties),
                    Options.CorrelationCookie, new EntityId(idpOptions.EntityId));

                SetHttpRedirectResponse(idpOptions.SingleLogoutEndpoint.Endpoint, redirectRequest.QueryString);
            }
            else if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpArtifact)
            {
                // The artifact generator gets a new Uri built from the endpoint's original string,
                // along with both entity IDs.
                GeneratedMessage message = await logoutRequestGeneratorFactory
                .Create(testSpOptions)
                .CreateArtifactBindingRequest(
                new EntityId(Options.ServiceProviderOptions.EntityId),
                new EntityId(idpOptions.EntityId),
                new Uri(idpOptions.SingleLogoutEndpoint.Endpoint.OriginalString));

                if (message is null || message.IsError)
                {
                    Logger.LogError($"Failed to create SAML request. Error: {message?.Error}, Description: {message?.ErrorDescription}");
                    throw new SamlMessageGeneratorException("Failed to create SAML request");
                }

                // message and postMessage or redirectMessage are the same object, so the
                // correlation entry uses the generated ID and RelayState either way.
                if (message is GeneratedPostMessage postMessage)
                {
                    await correlationStore.Add(Context.Response,
                        new SamlRequestCorrelationMessage(message.Message.Id.Value, message.RelayState, properties), Options.CorrelationCookie, new EntityId(idpOptions.EntityId));
                    await SetHttpPostResponse(postMessage);
                }
                else if (message is GeneratedRedirectMessage redirectMessage)
                {
                    await correlationStore.Add(Context.Response,
                    new SamlRequestCorrelationMessage(message.Message.Id.Value, message.RelayState, properties),
                    Options.CorrelationCookie, new EntityId(idpOptions.EntityId));
                    SetHttpRedirectResponse(idpOptions.SingleLogoutEndpoint.Endpoint, redirectMessage.QueryString);
                }
                else
                {
                    throw new SamlMessageGeneratorException("Unsupported generated artifact message type. " + message.Error);
                }
            }
            else
            {
                throw new SamlNotSupportedException("An unsupported binding type has been configured");
            }
        }

        /// <summary>
        /// Static IdentityProviderOptions take precedence. The configuration manager is used only
        /// when no static options exist. Its fetch is cancelled through RequestAborted if the
        /// client disconnects. If neither source is configured, idpOptions stays null.
        /// </summary>
        protected async Task UpdateIdpOptions()
        {
            if (idpOptions is null && Options.IdentityProviderOptions is not null)
            {
                idpOptions = Options.IdentityProviderOptions;
            }
            else if (idpOptions is null && Options.IdentityProviderOptions is null && Options.IdentityProviderConfigurationManager is not null)
            {
                idpOptions = await Options.IdentityProviderConfigurationManager.GetConfigurationAsync(Context.RequestAborted);
            }
        }

        /// <summary>
        /// Rebuilt from idpOptions on each call and passed to validators as the trusted description
        /// of the IdP. The signing certificates are copied into a new list. An SLO service is added
        /// only when the IdP has an SLO endpoint configured.
        /// </summary>
        private IdentityProvider GetIdentityProvider()
        {
            IdentityProvider identityProvider = new IdentityProvider
            {
                EntityId = idpOptions.EntityId,
                SingleSignOnService = new()
                    {
                        idpOptions.SingleSignOnEndpoint.ToService(),
                    },
                SigningCertificates = idpOptions.SigningCertificates.ToList(),
            };

            if (idpOptions.SingleLogoutEndpoint is not null)
            {
                identityProvider.SingleLogoutService = new()
                    {
                        idpOptions.SingleLogoutEndpoint.ToService(),
                    };
            }

            return identityProvider;
        }

        /// <summary>
        /// Runs on SignedOutCallbackPath. The parameter keys decide the case: SAMLart first because
        /// it must be resolved, then SAMLRequest (the IdP is asking this SP to log out), then
        /// SAMLResponse (the IdP is answering this SP's logout request). basePath joins the
        /// request's scheme, host and PathBase for the validators.
        /// </summary>
        protected async Task<bool> HandleSignOutAsync()
        {
            ExtractBindingTypeAndParameters(out string bindingType, out NameValueCollection parameters);
            string basePath = $"{Context.Request.Scheme}://{Context.Request.Host}{Context.Request.PathBase}";
            if (parameters.Get("SAMLart") != null)
            {
                return await HandleSignOutArtifactResponse(parameters, basePath);
            }

            if (parameters.Get("SAMLRequest") != null)
            {
                return await HandleSignOutRequest(bindingType, parameters, basePath);
            }

            if (parameters.Get("SAMLResponse") != null)
            {
                return await HandleSignOutResponse(bindingType, parameters, basePath);
            }

            Logger.LogWarning("Unsupported SAML logout message type.");

            // Returning true ends the pipeline even though nothing was processed, so the client
            // gets an empty response.
            return true;
        }

        /// <summary>
        /// After the exchange, parameters holds "ArtifactResponse". The inner message type chosen
        /// by the IdP decides whether it is handled as a logout request or a logout response, with
        /// the binding marked as Artifact.
        /// </summary>
        protected async Task<bool> HandleSignOutArtifactResponse(NameValueCollection parameters, string basePath)
        {
            await UpdateIdpOptions();

            ValidatedSamlMessage validatedArtifactMessage = await ExchangeSamlArtifact(parameters);
            string samlBindingType = SamlBindings.HttpArtifact;

            if (validatedArtifactMessage.Message is not SamlArtifactResponse innerMessage)
            {
                throw new SamlArtifactResolveException("Invalid artifact response message type");
            }

            return innerMessage.SamlMessageType switch
            {
                "LogoutRequest" => await HandleSignOutRequest(samlBindingType, parameters, basePath),
                "LogoutResponse" => await HandleSignOutResponse(samlBindingType, parameters, basePath),
                _ => throw new SamlArtifactResolveException($"Unsupported inner ArtifactResponse message type '{innerMessage.SamlMessageType}'."),
            };
        }

        /// <summary>
        /// Validates the IdP's LogoutResponse, matches it to the stored entry by InResponseTo and
        /// RelayState, and redirects to the RedirectUri saved at sign-out. Failures return false
        /// unless ThrowOnLogoutErrors is set, letting the request continue down the pipeline.
        /// </summary>
        private async Task<bool> HandleSignOutResponse(string bindingType, NameValueCollection parameters, string basePath)
        {
            await UpdateIdpOptions();

            SamlValidationResult result = await logoutResponseValidatorFactory
                .Create(Options.GetSamlSpOptions(null))
                .Validate(parameters, bindingType, Request.GetEncodedUrl(), basePath, Options.ServiceProviderOptions.EntityId, GetIdentityProvider(), null);

            SamlResponse samlResponse = result.ValidatedMessage?.Message as SamlResponse;

            if (result.IsError)
            {
                if (samlResponse != null)
                {
                    // When the response parsed but failed validation, its entry is dropped so the
                    // outstanding logout request cannot be completed later.
                    await correlationStore.Remove(samlResponse.InResponseTo.Value, Response, Options.CorrelationCookie, new EntityId(idpOptions.EntityId));
                }
                return await ProcessLogoutResponseError("Logout Response validation failed: " + result.Error);
            }

            // samlResponse is non-null past this point only if the validator returned a
            // SamlResponse. The stored entry is keyed by the InResponseTo value.
            SamlRequestCorrelationMessage message = await correlationStore.Get(samlResponse.InResponseTo.Value, Request, Options.CorrelationCookie, new EntityId(idpOptions.EntityId));

            if (message is null)
            {
                return await ProcessLogoutResponseError("Correlation Cookie not found. Logout Request has expired");
            }

            if (message.RelayState != result.ValidatedMessage.RelayState)
            {
                return await ProcessLogoutResponseError("Logout Response RelayState does not match RelayState stored in Correlation Cookie");
            }

            if (message.MessageId != samlResponse?.InResponseTo.Value)
            {
                return await ProcessLogoutResponseError("Logout Response InResponseTo value on request does not match stored UserId");
            }

            Logger.LogInformation("Logout Response Validated");

            // With no stored RedirectUri, true is still returned and the response is left empty.
            if (!string.IsNullOrEmpty(message.AuthenticationProperties?.RedirectUri))
            {
                Response.Redirect(message.AuthenticationProperties.RedirectUri);
            }

            return true;
        }

        /// <summary>
        /// Handles a LogoutRequest started by the IdP. The current user goes to the validator with
        /// the request. After validation the local session in SignOutScheme is cleared, and then a
        /// LogoutResponse is sent back.
        /// </summary>
        protected async Task<bool> HandleSignOutRequest(string bindingType, NameValueCollection parameters, string basePath)
        {
            await UpdateIdpOptions();

            SamlValidationResult result = await logoutRequestSpValidatorFactory
                .Create(Options.GetSamlSpOptions(null))
                .Validate(parameters, bindingType, Request.GetEncodedUrl(), basePath, Options.ServiceProviderOptions.EntityId, GetIdentityProvider(), Context.User);

            if (result.IsError)
            {
                return ProcessLogoutError("Logout Request validation failed: " + result.Error);
            }

            // the user is still authenticated - this logout handler triggers the sign out acknowledgement back to the provider

            // remove the local session cookie
            await SignOutCookie(Options.SignOutScheme);

            // The reply binding comes from the IdP's configured SLO endpoint, independent of how
            // the request arrived. For example, a Redirect-bound request still gets a POST reply
            // when the endpoint is POST.
            if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpPost)
            {
                GeneratedPostMessage postMessage = await logoutResponseGeneratorFactory
                .Create(Options.GetSamlSpOptions(null))
                .CreatePostBindingResponse(result.ValidatedMessage, Options.ServiceProviderOptions.EntityId);

                await SetHttpPostResponse(postMessage);
            }
            else if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpRedirect)
            {
                GeneratedRedirectMessage redirectMessage = await logoutResponseGeneratorFactory
                .Create(Options.GetSamlSpOptions(null))
                .CreateRedirectBindingResponse(result.ValidatedMessage, Options.ServiceProviderOptions.EntityId);

                SetHttpRedirectResponse(idpOptions.SingleLogoutEndpoint.Endpoint, redirectMessage.QueryString);
            }
            else if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpArtifact)
            {
                // The artifact reply, like the artifact request paths, may come back as either a
                // POST or a Redirect message and is dispatched on its runtime type.
                GeneratedMessage message = await logoutResponseGeneratorFactory
                .Create(Options.GetSamlSpOptions(null))
                .CreateArtifactBindingResponse(result.ValidatedMessage, Options.ServiceProviderOptions.EntityId);

                if (message is null || message.IsError)
                {
                    Logger.LogError($"Failed to create SAML response. Error: {message?.Error}, Description: {message?.ErrorDescription}");
                    throw new SamlMessageGeneratorException("Failed to create SAML response");
                }

                if (message is GeneratedPostMessage postMessage)
                {
                    await SetHttpPostResponse(postMessage);
                }
                else if (message is GeneratedRedirectMessage redirectMessage)
                {
                    SetHttpRedirectResponse(idpOptions.SingleLogoutEndpoint.Endpoint, redirectMessage.QueryString);
                }
                else
                {
                    throw new SamlMessageGeneratorException("Unsupported generated artifact message type. " + message.Error);
                }
            }
            else
            {
                throw new SamlNotSupportedException("An unsupported binding type has been configured");
            }

            return true;
        }

        /// <summary>
        /// Virtual, so a derived handler can replace how the local session is cleared.
        /// </summary>
        protected virtual async Task SignOutCookie(string cookie)
        {
            await Context.SignOutAsync(cookie);
        }

        /// <summary>
        /// Builds the same no-cache, UTF-8 auto-post page as the AuthnRequest path, sized by byte
        /// count. It is virtual so subclasses can change the rendering.
        /// </summary>
        protected virtual async Task SetHttpPostResponse(GeneratedPostMessage message)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(message.FormPostHtml);
            Response.ContentLength = buffer.Length;
            Response.ContentType = "text/html;charset=UTF-8";
            Response.Headers[Microsoft.Net.Http.Headers.HeaderNames.CacheControl] = "no-cache";
            Response.Headers[Microsoft.Net.Http.Headers.HeaderNames.Pragma] = "no-cache";
            Response.Headers[Microsoft.Net.Http.Headers.HeaderNames.Expires] = "-1";
            await Response.Body.WriteAsync(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// No-cache headers stop the browser from reusing the redirect. The separator depends on
        /// whether the endpoint already has a query. An endpoint whose Query is empty gets "?"
        /// before the generated string. One whose Query is "?tenant=a" gets "&amp;", keeping its
        /// own parameter. Passing false makes this a temporary 302 redirect.
        /// </summary>
        protected virtual void SetHttpRedirectResponse(Uri endpoint, string queryString)
        {
            Response.AddNoCacheHeaders();
            // prepend to the query string before redirecting
            string separator = string.IsNullOrWhiteSpace(endpoint.Query) ? "?" : "&";
            Response.Redirect(endpoint.OriginalString.RemoveTrailingSlash() + separator + queryString, false);
        }

        /// <summary>
        /// Always logs. It either returns false, so HandleRequestAsync reports the request as not
        /// handled and the pipeline continues, or throws when ThrowOnLogoutErrors is set.
        /// </summary>
        private bool ProcessLogoutError(string errorMessage)
        {
            // have to manually wind the user back to the post-logout uri
            Logger.LogError(errorMessage);

            if (!Options.ThrowOnLogoutErrors)
            {
                // skip this state and head off back to post-logout uri
                return false;
            }

            throw new InvalidOperationException(errorMessage);
        }

        /// <summary>
        /// Same outcome as ProcessLogoutError, wrapped in a Task for the async logout-response
        /// path.
        /// </summary>
        private async Task<bool> ProcessLogoutResponseError(string errorMessage)
        {
            return ProcessLogoutError(errorMessage);
        }

        /// <summary>
        /// Handles HTTP requests for a SAML Artifact Resolution
        /// </summary>
        /// <returns></returns>
        protected async Task<bool> HandleArtifactResolutionRequest()
        {
            // Serves SOAP ArtifactResolve calls from the IdP asking for a message this SP issued
            // by artifact. Method, media type, body readability and non-empty content are checked
            // in order before validation, and then a SOAP ArtifactResponse is written as text/xml.
            // Every failure path ends in HandleArtifactResolutionRequestError, which throws.
            Logger.LogDebug("Received artifact resolution request");

            if (!string.Equals(Request.Method, HttpMethod.Post.Method, StringComparison.OrdinalIgnoreCase))
            {
                return HandleArtifactResolutionRequestError($"Request received with invalid HTTP method '{Request.Method}'");
            }

            if (!Request.ContentType.Contains("text/xml", StringComparison.OrdinalIgnoreCase))
            {
                return HandleArtifactResolutionRequestError("Request received with invalid media type");
            }

            if (!Request.Body.CanRead)
            {
                return HandleArtifactResolutionRequestError("Request received with unreadable body");
            }

            string request;
            using (StreamReader stream = new StreamReader(Request.Body))
            {
                request = await stream.ReadToEndAsync();
            }

            if (string.IsNullOrWhiteSpace(request))
            {
                return HandleArtifactResolutionRequestError("Empty request received");
            }

            // Called only after the cheap request checks, so a malformed call never triggers an
            // IdP configuration fetch.
            await UpdateIdpOptions();

            SamlValidationResult validatedMessage = await artifactResolveRequestValidatorFactory
                .Create(Options.GetSamlSpOptions(null))
                .Validate(request, GetIdentityProvider());

            if (validatedMessage.IsError)
            {
                // When the message parsed but failed validation, its details are logged as well as
                // the error text.
                if (validatedMessage.ValidatedMessage != null)
                {
                    // log SAML message for additional information when logging for validation error
                    Logger.LogError($"{validatedMessage.Error}\n{new ValidatedSamlMessageLog(validatedMessage.ValidatedMessage)}");
                }
                return HandleArtifactResolutionRequestError($"{validatedMessage.Error}. {validatedMessage.ErrorDescription}");
            }

            // Covers both generating the SOAP response and writing it, turning either failure into
            // the common error path after logging the exception.
            try
            {
                GeneratedSoapMessage generatedMessage = await artifactResponseGeneratorFactory
                    .Create(Options.GetSamlSpOptions(null))
                    .CreateSoapBindingResponse(validatedMessage.ValidatedMessage, Options.ServiceProviderOptions.EntityId);

                Response.ContentType = "text/xml";

                await Response.WriteAsync(generatedMessage.SoapMessage);

                return true;
            }
            catch (Exception exc)
            {
                Logger.LogError(exc, "Failed to create SAML artifact response");
                return HandleArtifactResolutionRequestError("Failed to create SAML artifact response");
            }
        }

        /// <summary>
        /// Logs the detailed reason and then always throws a generic exception, so the detail stays
        /// in the log. The bool return type only lets callers write "return
        /// HandleArtifactResolutionRequestError(...)".
        /// </summary>
        private bool HandleArtifactResolutionRequestError(string logMessage)
        {
            Logger.LogError(logMessage);

            throw new SamlArtifactResolveException("Failed to process artifact resolution request");
        }
    }
}
