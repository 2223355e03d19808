using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;

namespace Cydetra.AspNetCore.Authentication.Saml2p;

/// <summary>
/// Options for the SAML 2.0 service provider handler. Construction sets the callback and
/// correlation cookie defaults; Validate checks the required settings, and GetSamlSpOptions turns
/// them into the per-request SamlSpOptions.
/// </summary>
public class Saml2pAuthenticationOptions : RemoteAuthenticationOptions
{
    public Saml2pAuthenticationOptions()
    {
        // Default assertion consumer path. Validate rejects an empty CallbackPath, so clearing
        // this without setting another fails at startup.
        CallbackPath = new PathString("/saml/acs");
        CorrelationCookie.Name = "Saml2pCorrelation";
        CorrelationCookie.HttpOnly = true;
        // The IdP posts the response back cross-site, and a cookie marked SameSite=Lax or Strict
        // would not be sent on that POST, so correlation would fail. Browsers accept SameSite=None
        // only together with the Secure flag, which is why SecurePolicy is Always.
        CorrelationCookie.SameSite = SameSiteMode.None;
        CorrelationCookie.SecurePolicy = CookieSecurePolicy.Always;
        // The cookie is marked essential so cookie consent policies do not suppress it, since
        // without it no sign-in can complete.
        CorrelationCookie.IsEssential = true;
        // The user has ten minutes to finish at the IdP before the correlation cookie expires and
        // the response can no longer be matched.
        CorrelationCookie.MaxAge = TimeSpan.FromMinutes(10);
        CorrelationCookie.Path = "/";

        Events = new RemoteAuthenticationEvents();
    }
    public SpOptions ServiceProviderOptions { get; set; }

    public IdpOptions IdentityProviderOptions { get; set; }

    /// <summary>
    ///     The list of IDP entity IDs that are allow to authenticate against this SP
    ///     A null or empty collection allows any IdP
    /// </summary>
    public ICollection<string> AllowedIdPs { get; set; }

    /// <summary>
    /// Describes how often this SP will check the latest IdP metadata for updated configuration data.
    /// </summary>
    public TimeSpan IdentityProviderMetadataRefreshInterval = TimeSpan.FromHours(12);

    /// <summary>
    /// The IdP metadata address, which is either a URL or a local file that contains the IdP metadata. If this
    /// property is set, then the IdentityProviderOptions property will be taken from the metadata address and
    /// is not used.
    /// </summary>
    public string IdentityProviderMetadataAddress { get; set; }

    /// <summary>
    /// Requires the IdP metadata address to use https. Set this to false only when developing
    /// against an IdP that has only http access.
    /// </summary>
    public bool IdentityProviderMetadataRequireHttps { get; set; } = true;

    /// <summary>
    /// If this value is set, the value is used and the IdentityProviderMetadataAddress property is ignored.
    /// </summary>
    public IConfigurationManager<IdpOptions> IdentityProviderConfigurationManager { get; set; }

    /// <summary>
    /// Controls whether the signature of the IdP metadata must be valid when the metadata is received.
    /// </summary>
    public bool RequireValidMetadataSignature { get; set; } = true;

    /// <summary>
    /// Passed unchanged into SamlSpOptions.TimeComparisonTolerance. It defaults to 0, and the unit
    /// is decided by the consumer of SamlSpOptions.
    /// </summary>
    public int TimeComparisonTolerance { get; set; }

    /// <summary>
    /// Controls whether errors while processing logout messages are thrown.
    /// When set to false, they are logged instead of thrown.
    /// </summary>
    public bool ThrowOnLogoutErrors { get; set; } = true;

    /// <summary>
    /// When set to true, challenges ask the IDP to force authentication.
    /// This can be overridden per challenge through SamlChallengeProperties.ForceAuthentication.
    /// </summary>
    public bool ForceAuthentication { get; set; }

    /// <summary>
    /// Controls the SAML protocol bindings used for SAML messages sent to the IDP.
    /// This could be urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST (default) or urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect
    /// </summary>
    public string ProtocolBinding { get; set; } = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";

    /// <summary>
    /// Mapping for the IdP returned NameID SAML attribute to one of the local claim types. The default
    /// maps to the http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier SAML claim type.
    /// </summary>
    public string NameIdClaimType { get; set; } = ClaimTypes.NameIdentifier;

    /// <summary>
    /// Setting this option to true means this SP will handle SAML response messages sent without a request (IdP-Initiated SSO).
    /// The default is false, as IdP-Initiated SSO is a security risk.
    /// </summary>
    public bool AllowIdpInitiatedSso { get; set; } = false;

    /// <summary>
    /// To support IdP-Initiated SSO correctly, the relaystate passed in the SAML response must map back to some service provider URI
    /// so list the allowed values in this list. Examples could be https://webapp1.mydomain.com, https://portal.mydomain.com or https://*.mydomain.com.
    /// </summary>
    public ICollection<string> AllowedIdpInitiatedRelayStates { get; set; } = new List<string>();

    /// <summary>
    /// After completing IdP Initiated SSO, the path to return to.
    /// Set this to something sensible such as your website root (Path.Empty)
    /// or a help page in case of errors.
    /// </summary>
    public PathString IdPInitiatedSsoCompletionPath { get; set; } = new PathString();

    /// <summary>
    /// Passed as CspOptions to every SamlSpOptions built by GetSamlSpOptions.
    /// </summary>
    public SamlCspOptions SamlCspOptions { get; set; } = new SamlCspOptions();

    /// <summary>
    /// Signing options used for outgoing SAML messages.
    /// </summary>
    public SigningOptions SigningOptions { get; set; } = new ();

    /// <summary>
    /// Used in the call to IAuthenticationService.SignOutAsync, specifies a sign out scheme.
    /// </summary>
    public string SignOutScheme { get; set; }

    /// <summary>
    /// When set to true, requests that are not handled are skipped.
    /// </summary>
    public bool SkipUnrecognizedRequests { get; set; }

    /// <summary>
    /// By default, all requested authnContext schemes are verified
    /// against the SAML2p assertion response during signinAsync calls.
    /// Set this to true to bypass authnContext verification.
    /// </summary>
    public bool SkipAuthnContextCheck { get; set; }

    /// <summary>
    /// When set to true, only LogoutRequests which are signed by the IdP are processed further.
    /// Default value is false.
    /// </summary>
    public bool RequireSignedLogoutRequests { get; set; }

    /// <summary>
    /// When set to true, only LogoutResponses which are signed by the IdP are processed further.
    /// Default value is false.
    /// </summary>
    public bool RequireSignedLogoutResponses { get; set; }

    /// <summary>
    /// When set to true, LogoutRequests are only processed when the user
    /// is already authenticated. Default value is false.
    /// </summary>
    public bool RequireAuthenticatedUserForLogoutRequests { get; set; }

    /// <summary>
    /// You can optionally inform the IdP of your desired SAML NameID format in the 
    /// outbound request. Do not set if you are unsure (default null).
    /// </summary>
    public NameIdPolicy NameIdPolicy { get; set; }

    /// <summary>
    /// Defines if the SAML messages handled should be logged for debugging
    /// purposes.
    /// </summary>
    public bool LogSamlMessages { get; set; }

    /// <summary>
    /// Licensee information.
    /// </summary>
    public string Licensee { get; set; }

    /// <summary>
    /// License key.
    /// </summary>
    public string LicenseKey { get; set; }

    /// <summary>
    /// Gets or sets the session index claim type.
    /// </summary>
    /// <value>
    /// The session index claim type.
    /// </value>
    public string IdPSessionIndexClaimType { get; set; }

    /// <summary>
    /// Runs after base validation. A metadata address alone is enough for the IdP side, so
    /// IdentityProviderOptions is validated only when it is set. When only the address is given,
    /// the IdP settings are checked after loading, not here.
    /// </summary>
    public override void Validate()
    {
        base.Validate();
        if (!CallbackPath.HasValue)
        {
            throw new ArgumentException("Options.CallbackPath must be provided.", nameof(CallbackPath));
        }

        if (ServiceProviderOptions == null)
        {
            throw new ArgumentException("Options.ServiceProviderOptions must be provided.", nameof(ServiceProviderOptions));
        }
        ServiceProviderOptions.Validate();

        // At least one source of IdP configuration is required. When both are given, this method
        // does not decide which one wins.
        if (IdentityProviderOptions == null && string.IsNullOrEmpty(IdentityProviderMetadataAddress))
        {
            throw new ArgumentException("Either Options.IdentityProviderOptions or Options.IdentityProviderMetadataAddress must be provided.", "IdentityProviderOptions/IdentityProviderMetadataAddress");
        }

        IdentityProviderOptions?.Validate();
    }

    /// <summary>
    /// For SAML Single Logout to work as an SP,
    /// the SLO Response path is required.
    /// </summary>
    public PathString SignedOutCallbackPath { get; set; }

    /// <summary>
    /// The PathString to the SOAP artifact resolution service endpoint.
    /// </summary>
    public PathString ArtifactResolutionService { get; set; }

    /// <summary>
    /// An artifact for static artifact resolution must remain valid for a reasonable period of time, but it MUST
    /// expire eventually. The actual length of time an artifact remains valid will often be
    /// specific to the pair of sites involved and will be subject to their operational policies
    /// </summary>
    public TimeSpan ArtifactLifeTime { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>
    /// A SAML binding for delivery of the artifact from the source site to the destination site.
    /// </summary>
    public string ArtifactDeliveryBindingType { get; set; } = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";

    /// <summary>
    ///  An artifact resolution request MUST be signed only if a binding is used that does not provide
    ///  message authentication and integrity protection (for example, the HTTP Artifact
    ///  binding)
    /// </summary>
    public bool RequireSignedArtifactResolveRequests { get; set; } = true;

    /// <summary>
    /// An artifact response also MUST be signed or sent using a mutually authenticated channel to ensure
    /// that the issuer can be authenticated and the message integrity verified.
    /// </summary>
    public bool RequireSignedArtifactResponses { get; set; } = true;

    /// <summary>
    /// Requires SAML messages to carry a Destination attribute.
    /// </summary>
    public bool RequireSamlMessageDestination { get; set; } = true;

    /// <summary>
    /// Determines the accepted window in which a SAML message must be received from the IDP.
    /// It is 5 minutes by default.
    /// </summary>
    public TimeSpan MessageTrustLength { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>
    /// The authentication context requested from the IDP.
    /// This can be overridden per challenge through SamlChallengeProperties.RequestedAuthnContext.
    /// </summary>
    public RequestedAuthenticationContext RequestedAuthenticationContext { get; set; }

    /// <summary>
    /// Builds the per-request SamlSpOptions. For each challenge parameter that is present, the
    /// value from the AuthenticationProperties wins over the configured option. A null properties
    /// object, or a parameter that is missing, falls back to the option.
    /// </summary>
    internal SamlSpOptions GetSamlSpOptions(AuthenticationProperties authenticationProperties = null)
    {
        // ForceAuthentication and AttributeConsumingServiceIndex are read as nullable types, so
        // that an unset parameter falls back to the option instead of becoming false or 0. The
        // AuthenticationRequestSubject value comes only from the challenge and has no option to
        // fall back to.
        var samlSpOptions = new SamlSpOptions
        {
            EntityId = ServiceProviderOptions.EntityId,
            AcsPath = CallbackPath,
            SloPath = SignedOutCallbackPath,
            ArsPath = ArtifactResolutionService,
            AuthenticationRequestsSigned = ServiceProviderOptions.SignAuthenticationRequests,
            SigningCertificate = ServiceProviderOptions.SigningCertificate,
            ValidationCertificates = ServiceProviderOptions.ValidationCertificates,
            EncryptionCertificate = ServiceProviderOptions.EncryptionCertificate,
            RequireEncryptedAssertions = ServiceProviderOptions.RequireEncryptedAssertions,
            AttributeConsumingServices = ServiceProviderOptions.AttributeConsumingServices,
            MetadataOptions = ServiceProviderOptions.MetadataOptions,
            TimeComparisonTolerance = TimeComparisonTolerance,
            ForceAuthentication = authenticationProperties?.GetParameter<bool?>(SamlChallengeProperties.ForceAuthenticationKey) ?? ForceAuthentication,
            RequestedAuthenticationContext = authenticationProperties?.GetParameter<RequestedAuthenticationContext>(SamlChallengeProperties.RequestedAuthnContextKey) ?? RequestedAuthenticationContext,
            AttributeConsumingServiceIndex = 
                authenticationProperties?.GetParameter<int?>(SamlChallengeProperties.AttributeConsumingServiceIndexKey) ?? ServiceProviderOptions.AttributeConsumingServiceIndex,
            ProtocolBinding = ProtocolBinding,
            NameIdClaimType = NameIdClaimType,
            RequireSamlMessageDestination = RequireSamlMessageDestination,
            RequireSignedLogoutRequests = RequireSignedLogoutRequests,
            MessageTrustLength = MessageTrustLength,
            RequireSignedLogoutResponses = RequireSignedLogoutResponses,
            RequireAuthenticatedUserForLogoutRequests = RequireAuthenticatedUserForLogoutRequests,
            SignOutScheme = SignOutScheme,
            WantAssertionsSigned = ServiceProviderOptions.WantAssertionsSigned,
            AllowedIdPs = authenticationProperties?.GetParameter<ICollection<string>>(SamlChallengeProperties.AllowedIdPsKey) ?? AllowedIdPs,
            AuthenticationRequestSubject = authenticationProperties?.GetParameter<Saml2Subject>(SamlChallengeProperties.SubjectKey),
            NameIdPolicy = NameIdPolicy,
            CspOptions = SamlCspOptions,
            ThrowOnLogoutErrors = ThrowOnLogoutErrors,
            AllowedIdpInitiatedRelayStates = AllowedIdpInitiatedRelayStates,
            ArtifactDeliveryBindingType = ArtifactDeliveryBindingType,
            ArtifactLifeTime = ArtifactLifeTime,
            RequireSignedArtifactResponses = RequireSignedArtifactResponses,
            RequireSignedArtifactResolveRequests = RequireSignedArtifactResolveRequests,
            SigningOptions = SigningOptions,
            LogSamlMessages = LogSamlMessages,
            SkipAuthnContextCheck = SkipAuthnContextCheck,
            IdPSessionIndexClaimType = IdPSessionIndexClaimType
        };

        return samlSpOptions;
    }
}

/// <summary>
/// Service provider identity, certificates and metadata settings. They are checked by Validate,
/// which is called from Saml2pAuthenticationOptions.Validate.
/// </summary>
public class SpOptions
{
    public PathString MetadataPath { get; set; } = new("/saml");
    
    public string EntityId { get; set; }

    public bool SignAuthenticationRequests { get; set; }

    public X509Certificate2 SigningCertificate { get; set; }

    public X509Certificate2 EncryptionCertificate { get; set; }

    public bool RequireEncryptedAssertions { get; set; }

    public bool WantAssertionsSigned { get; set; }

    public List<AttributeConsumingService> AttributeConsumingServices { get; set; }

    public int? AttributeConsumingServiceIndex { get; set; }

    /// <summary>
    /// CacheDuration uses the xs:duration format, so PT1H means one hour.
    /// </summary>
    public ServiceProviderMetadataOptions MetadataOptions { get; set; } = new ServiceProviderMetadataOptions
    {
        ValidUntilInterval = null,
        CacheDuration = "PT1H"
    };

    /// <summary>
    /// Additional certs that may be required to successfully validate the SOAP request and response if required.
    /// </summary>
    public ICollection<X509Certificate2> ValidationCertificates { get; set; } = new List<X509Certificate2>();

    /// <summary>
    /// The certificate checks depend on the flags. A signing certificate is required only when
    /// requests are signed. An encryption certificate is required only when encrypted assertions
    /// are required, but any encryption certificate that is set must carry a private key so that
    /// assertions can be decrypted.
    /// </summary>
    internal void Validate()
    {
        if (string.IsNullOrWhiteSpace(EntityId))
        {
            throw new ArgumentException("ServiceProviderOptions.EntityId must be provided.", nameof(EntityId));
        }

        if (!MetadataPath.HasValue)
        {
            throw new ArgumentException("ServiceProviderOptions.MetadataPath must be provided.", nameof(MetadataPath));
        }

        if (SignAuthenticationRequests && (SigningCertificate == null))
        {
            throw new ArgumentException("ServiceProviderOptions.SigningCertificate must be provided to sign requests", nameof(SigningCertificate));
        }

        if (RequireEncryptedAssertions && (EncryptionCertificate == null))
        {
            throw new ArgumentException("ServiceProviderOptions.EncryptionCertificate must be provided.", nameof(EncryptionCertificate));
        }

        if ((EncryptionCertificate != null) && !EncryptionCertificate.HasPrivateKey)
        {
            throw new ArgumentException("ServiceProviderOptions.EncryptionCertificate must have a private key", nameof(EncryptionCertificate));
        }
    }
}

/// <summary>
/// IdP settings, supplied either directly or built from metadata by the configuration manager.
/// </summary>
public class IdpOptions
{
    public string EntityId { get; set; }

    /// <summary>
    /// IDP SSO Endpoint to send authentication messages to
    /// </summary>
    public SamlEndpoint SingleSignOnEndpoint { get; set; }
    
    /// <summary>
    /// IDP endpoint to send logout messages to
    /// </summary>
    public SamlEndpoint SingleLogoutEndpoint { get; set; }

    /// <summary>
    /// The IDP certificates used to validate signatures.
    /// </summary>
    private ICollection<X509Certificate2> signingCertificates = new List<X509Certificate2>();
    public ICollection<X509Certificate2> SigningCertificates
    {
        // The getter never returns null: assigning null stores null but reads back as a new, empty
        // list. Items added to that fresh list are not kept.
        get => signingCertificates ?? new List<X509Certificate2>();
        set => signingCertificates = value;
    }

    /// <summary>
    /// Idp can also optionally support SAML ArtifactResolution requests/responses.
    /// </summary>
    public SamlEndpoint ArtifactResolutionEndpoint {
        get;
        set;
    }
    
    internal void Validate()
    {
        if (string.IsNullOrWhiteSpace(EntityId))
        {
            throw new ArgumentException("IdentityProviderOptions.EntityId must be provided.", nameof(EntityId));
        }

        if (SingleSignOnEndpoint == null)
        {
            throw new ArgumentException("IdentityProviderOptions.SingleSignOnEndpoint must be provided.", nameof(SingleSignOnEndpoint));
        }

        // The getter never returns null, so in practice this check only rejects an empty
        // collection.
        if (SigningCertificates == null || !SigningCertificates.Any())
        {
            throw new ArgumentException("IdentityProviderOptions.SigningCertificates must be provided", nameof(SigningCertificates));
        }
        
        // Artifact resolution is a back-channel exchange, so only the SOAP binding is accepted for
        // it.
        if (ArtifactResolutionEndpoint != null && ArtifactResolutionEndpoint.BindingType != SamlBindingTypes.Soap)
        {
            throw new ArgumentException($"{nameof(ArtifactResolutionEndpoint)} uses unsupported binding type. Only the '{SamlBindingTypes.Soap}' binding is supported");
        }
    }
}

/// <summary>
/// AuthenticationProperties with typed accessors for the per-challenge overrides that
/// GetSamlSpOptions reads. The key strings are shared with those reads, so renaming a key breaks
/// the override.
/// </summary>
public class SamlChallengeProperties : AuthenticationProperties
{
    public SamlChallengeProperties() { }
    public SamlChallengeProperties(IDictionary<string, string> items) : base(items) { }
    public SamlChallengeProperties(IDictionary<string, string> items, IDictionary<string, object> parameters)
        : base(items, parameters) { }

    /// <summary>
    /// Parameter key for <see cref="AllowedIdPs"/>.
    /// </summary>
    public static readonly string AllowedIdPsKey = "AllowedIdPs";

    /// <summary>
    /// Parameter key for <see cref="ForceAuthentication"/>.
    /// </summary>
    public static readonly string ForceAuthenticationKey = "ForceAuthentication";

    /// <summary>
    /// Parameter key for <see cref="Subject"/>.
    /// </summary>
    public static readonly string SubjectKey = "Subject";

    /// <summary>
    /// Parameter key for <see cref="RequestedAuthnContext"/>
    /// </summary>
    public static readonly string RequestedAuthnContextKey = "RequestedAuthnContext";

    /// <summary>
    /// Parameter key for <see cref="RequestedAttributeConsumingServiceIndex"/>.
    /// </summary>
    public static readonly string AttributeConsumingServiceIndexKey = "AttributeConsumingServiceIndex";

    /// <summary>
    /// The list of IDP entity IDs that are allow to authenticate against this SP for this challenge
    /// </summary>
    public ICollection<string> AllowedIdPs
    {
        get => GetParameter<ICollection<string>>(AllowedIdPsKey);
        // Values are stored in Parameters, which are not part of Items.
        set => SetParameter(AllowedIdPsKey, value);
    }

    /// <summary>
    /// Gets or sets if the challenge should be forced to authenticate
    /// </summary>
    public bool? ForceAuthentication
    {
        get => GetParameter<bool?>(ForceAuthenticationKey);
        set => SetParameter(ForceAuthenticationKey, value);
    }

    /// <summary>
    /// Gets or sets the Subject element of the authentication request.
    /// </summary>
    public Saml2Subject Subject
    {
        get => GetParameter<Saml2Subject>(SubjectKey);
        set => SetParameter(SubjectKey, value);
    }

    /// <summary>
    /// Gets or sets the RequestedAuthnContext to be sent. Optional.
    /// </summary>
    public RequestedAuthenticationContext RequestedAuthnContext
    {
        get => GetParameter<RequestedAuthenticationContext>(RequestedAuthnContextKey);
        set => SetParameter(RequestedAuthnContextKey, value);
    }

    /// <summary>
    /// Gets or sets the RequestedAttributeConsumingServiceIndex. Optional.
    /// </summary>
    public int? RequestedAttributeConsumingServiceIndex
    {
        get => GetParameter<int?>(AttributeConsumingServiceIndexKey);
        set => SetParameter(AttributeConsumingServiceIndexKey, value);
    }

    /// <summary>
    /// Parameter key for <see cref="ChallengeBindingType"/>.
    /// </summary>
    public static readonly string ChallengeBindingTypeKey = "ChallengeBindingType";

    /// <summary>
    /// A challenge binding can be supplied to the SAML2P challenge to override the protocol
    /// binding type that is used for the remote challenge.
    /// </summary>
    public string ChallengeBindingType
    {
        // The string is stored as given; this class does not check it against the known binding
        // URNs.
        get => GetParameter<string>(ChallengeBindingTypeKey);
        set => SetParameter(ChallengeBindingTypeKey, value);
    }
}

public class SamlEndpoint
{
    /// <summary>
    /// The URI of the Idp endpoint
    /// </summary>
    public Uri Endpoint { get; }

    /// <summary>
    /// The type of endpoint (e.g. SAML2P-POST)
    /// </summary>
    public SamlBindingTypes BindingType { get; }

    /// <summary>
    /// The Uri constructor throws on a relative or malformed address, so configuration errors show
    /// up at construction.
    /// </summary>
    public SamlEndpoint(string endpoint, SamlBindingTypes bindingType)
    {
        if (endpoint == null)
        {
            throw new ArgumentNullException(nameof(endpoint));
        }

        Endpoint = new Uri(endpoint);
        BindingType = bindingType;
    }

    /// <summary>
    /// Maps the binding type to its SAML 2.0 binding URN. An enum value without a case throws.
    /// </summary>
    internal Service ToService()
    {
        string binding;

        switch (BindingType)
        {
            case SamlBindingTypes.HttpRedirect:
                binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";
                break;
            case SamlBindingTypes.HttpPost:
                binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
                break;
            case SamlBindingTypes.Soap:
                binding = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP";
                break;
            case SamlBindingTypes.HttpArtifact:
                binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact";
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // OriginalString keeps the address exactly as it was configured, without Uri
        // normalisation. The value 0 is passed as the index and false as the is-default flag.
        return new Cydetra.Saml.Models.Service(binding, Endpoint.OriginalString, 0, false);
    }
}
