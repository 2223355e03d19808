using Duende.IdentityServer;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Claims;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.Models;
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{

    /// <summary>
    /// Expression model for client.
    /// </summary>
    public abstract class Client
        : Interfaces.IAuthorizationResource
    {
        /// <summary>
        /// Id of the client entry
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The  client type
        /// </summary>
        protected Client(GenericClientType clientType)
        {
            // Only this constructor assigns ClientType; the parameterless one leaves it at the
            // enum's default value, so derived types using it must set the type themselves.
            this.ClientType = clientType;
        }

        /// <summary>
        /// Can only be used by derived types
        /// </summary>
        protected Client() { }

        // 
        // Summary:
        //     Gets or sets a value indicating whether this client is enabled.
        public bool Enabled { get; set; }

        //
        // Summary:
        //     Unique ID of the client.
        [Required]
        [MaxLength(50)]

        public string ClientId { get; set; }

        // 
        // Summary:
        //     Gets or sets the protocol type (e.g. OpenIdConnect or Saml2p).
        [Required]
        [MaxLength(200)]
        public string ProtocolType { get; set; }

        /// <summary>
        /// The client secrets.
        /// </summary>
        public ICollection<Secret> ClientSecrets { get; set; }

        // 
        // Summary:
        //     Specifies whether a client secret is required to obtain a token using the token
        //     endpoint.
        public bool RequireClientSecret { get; set; }

        // 
        // Summary:
        //     Client display name (used for logging and consent screen)
        [MaxLength(200)]
        public string ClientName { get; set; }

        // 
        // Summary:
        //     URI to further information about client (used on consent screen)
        [MaxLength(2000)]
        public string ClientUri { get; set; }

        // 
        // Summary:
        //     URI to client logo (used on consent screen)
        [MaxLength(2000)]
        public string LogoUri { get; set; }

        // 
        // Summary:
        //     Specifies whether a consent screen is required.
        public bool RequireConsent { get; set; }

        // 
        // Summary:
        //     Specifies whether user can choose to store consent decisions.
        public bool AllowRememberConsent { get; set; }

        // 
        // Summary:
        //     Gets or sets the allowed grant types.
        public ICollection<string> AllowedGrantTypes { get; set; }

        // 
        // Summary:
        //     Specifies whether a proof key is required for authorization code based token requests.
        public bool RequirePkce { get; set; }

        // 
        // Summary:
        //     Specifies whether a proof key can be sent using plain method (not recommended).
        public bool AllowPlainTextPkce { get; set; }

        // 
        // Summary:
        //     Specifies whether access tokens are transmitted via the browser for this client
        //     (this is relevant for the implicit and hybrid flow only).
        //     This reduces attack surface a bit, so only enable when required.
        public bool AllowAccessTokensViaBrowser { get; set; }

        // 
        // Summary:
        //     Specifies whether the client should only accept DPoP bound access tokens.
        //
        public bool RequireDPoP { get; set; }

        // 
        // Summary:
        //     Controls the validation mode for DPoP proofs.
        //
        public DPoPTokenExpirationValidationMode DPoPValidationMode { get; set; }

        // 
        // Summary:
        //     Controls the acceptable clock skew allowed for DPoP proofs.
        //
        public TimeSpan DPoPClockSkew { get; set; }

        // 
        // Summary:
        //     Specifies the URI a client can use to initiate login
        [MaxLength(2000)]
        public string InitiateLoginUri { get; set; }

        // 
        // Summary:
        //     Gets or sets the allowed redirect URI`s (for user agent based flows).
        public ICollection<string> RedirectUris { get; set; }

        // 
        // Summary:
        //     Gets or sets the allowed post logout redirect URI`s (for user agent based flows).
        public ICollection<string> PostLogoutRedirectUris { get; set; }

        // 
        // Summary:
        //     Specifies logout URI at client for HTTP front-channel based logout.
        [MaxLength(2000)]
        public string FrontChannelLogoutUri { get; set; }

        // 
        // Summary:
        //     Specifies if the user`s session id should be sent to the front-channel logout URI.
        public bool FrontChannelLogoutSessionRequired { get; set; }

        // 
        // Summary:
        //     Specifies whether refresh tokens are requested (offline_access is also checked).
        public bool AllowOfflineAccess { get; set; }

        /// <summary>
        /// Which oauth scopes can this client access
        /// </summary>
        public ICollection<string> AllowedScopes { get; set; }

        // 
        // Summary:
        //     Specifies whether JWT access tokens should embed a unique ID (via the jti claim).
        //
        public bool IncludeJwtId { get; set; }

        /// <summary>
        /// Custom client claims
        /// </summary>
        public ICollection<Claim> Claims { get; set; }

        // 
        // Summary:
        //     Specifies whether client claims are always sent.
        public bool AlwaysSendClientClaims { get; set; }

        // 
        // Summary:
        //     Gets or sets a value to prefix on client claim types.
        public string ClientClaimsPrefix { get; set; }

        // 
        // Summary:
        //     When requesting both an id token and access token, should the user claims always
        //     be added to the id token instead of requiring the client to use the UserInfo
        //     endpoint.
        public bool AlwaysIncludeUserClaimsInIdToken { get; set; }

        /// <summary>
        /// Lifetime of identity token in seconds
        /// </summary>
        public int IdentityTokenLifetime { get; set; }

        /// <summary>
        /// Lifetime of access token in seconds
        /// </summary>
        public int AccessTokenLifetime { get; set; }

        /// <summary>
        /// Lifetime of authorization code in seconds
        /// </summary>
        public int AuthorizationCodeLifetime { get; set; }

        /// <summary>
        /// Maximum lifetime of a refresh token in seconds.
        /// </summary>
        public int AbsoluteRefreshTokenLifetime { get; set; }

        /// <summary>
        /// Sliding lifetime of a refresh token in seconds.
        /// </summary>
        public int SlidingRefreshTokenLifetime { get; set; }

        /// <summary>
        /// Indicates whether the access token (and its claims) should be updated on a refresh token request.
        /// </summary>
        public bool UpdateAccessTokenClaimsOnRefresh { get; set; }

        // 
        // Summary:
        //     Specifies if the client supports interactive authentication.
        public bool EnableLocalLogin { get; set; }

        /// <summary>
        /// Gets or sets the identity provider restrictions.
        /// </summary>
        public ICollection<string> IdentityProviderRestrictions { get; set; }

        /// <summary>
        /// CORS origin.
        /// </summary>
        public ICollection<string> AllowedCorsOrigins { get; set; }

        // 
        // Summary:
        //     Description of the client.
        [MaxLength(1000)]
        public string Description { get; set; }

        /// <summary>
        /// Freeform property bag.
        /// </summary>
        public IDictionary<string, string> Properties { get; set; }

        // 
        // Summary:
        //     Salt value used in pair-wise subjectId generation for users of this client.
        [MaxLength(200)]
        public string PairWiseSubjectSalt { get; set; }

        // 
        // Summary:
        //     Lifetime of a user consent in seconds.
        [Range(0, int.MaxValue)]
        public int? ConsentLifetime { get; set; }

        // 
        // Summary:
        //     Specifies if the back-channel logout URI needs a session id to be passed.
        public bool BackChannelLogoutSessionRequired { get; set; }

        // 
        // Summary:
        //     Specifies logout URI at client for HTTP back-channel based logout.
        [MaxLength(2000)]
        public string BackChannelLogoutUri { get; set; }

        /// <summary>
        /// Time when the resource was created.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Time when the resource was last updated.
        /// </summary>
        public DateTime Updated { get; set; }

        /// <summary>
        /// Time when resource was last used.
        /// </summary>
        public DateTime LastAccessed { get; set; }

        // 
        // Summary:
        //     User SSO timeout lifetime.
        [Range(0, int.MaxValue)]
        public int? UserSsoLifetime { get; set; }

        // 
        // Summary:
        //     Gets or sets the type of the user code.
        [MaxLength(100)]
        public string UserCodeType { get; set; }

        // 
        // Summary:
        //     Gets or sets the device code lifetime in seconds.
        public int DeviceCodeLifetime { get; set; }

        // 
        // Summary:
        //     A non-editable client is a client that cannot be edited in the back office.
        public bool NonEditable { get; set; }

        // 
        // Summary:
        //     Specifies the allowed JWT signing algorithms for this client. This is specifically
        //     used for ID tokens.
        public ICollection<string> AllowedIdentityTokenSigningAlgorithms { get; set; }

        // 
        // Summary:
        //     Gets or sets the refresh token expiration.
        [Required]
        public TokenExpiration RefreshTokenExpiration { get; set; }



        // 
        // Summary:
        //     Gets or sets the access token type.
        [Required]
        public AccessTokenType AccessTokenType { get; set; }

        // 
        // Summary:
        //     Gets or sets the refresh token usage.
        public TokenUsage RefreshTokenUsage { get; set; }

        // 
        // Summary:
        //     Value of ClientId in uppercase, used for case-insensitive lookups.
        [MaxLength(200)]
        public string NormalizedClientId { get; set; }

        // 
        // Summary:
        //     Value of ClientName in uppercase, used for case-insensitive lookups.
        [MaxLength(200)]
        public string NormalizedClientName { get; set; }

        // 
        // Summary:
        //     When enabled, the lifetime of persisted grants (authorization codes, access tokens,
        //     refresh tokens, reference tokens, consents, server-side sessions, CIBA requests
        //     and device flows) will be aligned with the lifetime of the user session.
        //     When disabled, the client can control these lifetimes independent of the user
        //     session.
        public Boolean? CoordinateLifetimeWithUserSession { get; set; }

        // 
        // Summary:
        //     Gets or sets a value indicating whether used pushed authorization requests (PAR).
        public bool RequirePushedAuthorization { get; set; }

        // 
        // Summary:
        //     Gets or sets the pushed authorization request lifetime in seconds.
        public int? PushedAuthorizationLifetime { get; set; }

        /// <summary>
        /// The client type
        /// </summary>
        public GenericClientType ClientType { get; set; }

        /// <summary>
        /// Applies some sensible defaults for a new object, can be overidden by derived types.
        /// </summary>
        protected virtual void InitializeDefaults()
        {

        }

        /// <inheritdoc/>
        public virtual ClientDto ToDto()
        {
            // ToDto first fills the base fields, then passes the DTO to ToDtoExtended so derived
            // types can add their own values last. DPoPClockSkew is sent as total seconds rather
            // than a TimeSpan, so a five-minute skew becomes 300.
            var dto = new ClientDto()
            {

                Id = Id,
                AbsoluteRefreshTokenLifetime = AbsoluteRefreshTokenLifetime,
                AccessTokenType = AccessTokenType,
                AccessTokenLifetime = AccessTokenLifetime,
                AllowAccessTokensViaBrowser = AllowAccessTokensViaBrowser,
                RequireDPoP = RequireDPoP,
                DPoPValidationMode = DPoPValidationMode,
                DPoPClockSkew = DPoPClockSkew.TotalSeconds,
                InitiateLoginUri = InitiateLoginUri
            };

            // Each collection is copied into a new list so that edits to the DTO do not reach this
            // entity. A null collection stays null in the DTO rather than becoming an empty list,
            // so consumers must handle null.
            dto.AllowedCorsOrigins = AllowedCorsOrigins?.ToList();
            dto.AllowedGrantTypes = AllowedGrantTypes?.ToList();
            dto.AllowedIdentityTokenSigningAlgorithms = AllowedIdentityTokenSigningAlgorithms?.ToList();
            dto.AllowedScopes = AllowedScopes?.ToList();
            dto.AllowOfflineAccess = AllowOfflineAccess;
            // Dictionary entries become key/value DTO pairs. Their order follows the dictionary's
            // enumeration order, which is not guaranteed to be stable.
            dto.Properties = Properties?.Select(x => new PropertyDto
            {
                Key = x.Key,
                Value = x.Value
            }).ToList();
            dto.ClientId = ClientId;
            dto.Description = Description;
            dto.AllowPlainTextPkce = AllowPlainTextPkce;
            dto.AllowRememberConsent = AllowRememberConsent;
            dto.AlwaysIncludeUserClaimsInIdToken = AlwaysIncludeUserClaimsInIdToken;
            dto.AlwaysSendClientClaims = AlwaysSendClientClaims;
            dto.AuthorizationCodeLifetime = AuthorizationCodeLifetime;
            dto.BackChannelLogoutSessionRequired = BackChannelLogoutSessionRequired;
            dto.BackChannelLogoutUri = BackChannelLogoutUri;
            // Only the claim type and value are carried over; the issuer, value type and any claim
            // properties are dropped.
            dto.Claims = Claims?.Select(x => new ClaimDto
            {
                Type = x.Type,
                Value = x.Value
            })?.ToList();
            dto.ClientClaimsPrefix = ClientClaimsPrefix;
            dto.ClientName = ClientName;
            // Each secret converts itself through its own ToDto; a null secrets collection gives a
            // null list in the DTO.
            dto.ClientSecrets = ClientSecrets?.Select(x => x.ToDto()).ToList();
            dto.ClientType = ClientType;
            dto.ClientUri = ClientUri;
            dto.ConsentLifetime = ConsentLifetime;
            dto.DeviceCodeLifetime = DeviceCodeLifetime;
            dto.EnableLocalLogin = EnableLocalLogin;
            dto.Enabled = Enabled;
            dto.NonEditable = NonEditable;
            dto.FrontChannelLogoutSessionRequired = FrontChannelLogoutSessionRequired;
            dto.FrontChannelLogoutUri = FrontChannelLogoutUri;
            dto.IdentityProviderRestrictions = IdentityProviderRestrictions?.ToList();
            dto.IdentityTokenLifetime = IdentityTokenLifetime;
            dto.IncludeJwtId = IncludeJwtId;
            dto.LogoUri = LogoUri;
            dto.PairWiseSubjectSalt = PairWiseSubjectSalt;
            dto.PostLogoutRedirectUris = PostLogoutRedirectUris?.ToList();
            dto.ProtocolType = ProtocolType;
            dto.RedirectUris = RedirectUris?.ToList();
            dto.RefreshTokenExpiration = RefreshTokenExpiration;
            dto.RefreshTokenUsage = RefreshTokenUsage;
            dto.RequireClientSecret = RequireClientSecret;
            dto.RequireConsent = RequireConsent;
            dto.RequirePkce = RequirePkce;
            dto.SlidingRefreshTokenLifetime = SlidingRefreshTokenLifetime;
            dto.UpdateAccessTokenClaimsOnRefresh = UpdateAccessTokenClaimsOnRefresh;
            dto.UserCodeType = UserCodeType;
            // The DTO spells this property UserSSOLifetime, with a different casing from the
            // entity's UserSsoLifetime.
            dto.UserSSOLifetime = UserSsoLifetime;
            dto.RequirePushedAuthorization = RequirePushedAuthorization;
            dto.PushedAuthorizationLifetime = PushedAuthorizationLifetime;


            // This hook runs last, so anything a derived type sets here overrides the base values
            // already copied above.
            dto = ToDtoExtended(dto);
            return dto;
        }

        /// <summary>
        /// Used by derived types to extend the DTO
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected virtual ClientDto ToDtoExtended(ClientDto dto)
        {
            // The base implementation adds nothing and returns the same instance unchanged.
            return dto;
        }


        /// <inheritdoc/>
        public string ResourceType => "client";
        /// <inheritdoc/>
        public string ResourceIdentifier => Id;

    }
}
