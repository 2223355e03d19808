using System.Collections.Generic;
using Duende.IdentityServer.Models;
using GalviZa.Manager.BusinessLogic;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using AccessTokenType = GalviZa.Manager.BusinessLogic.AccessTokenType;
using TokenExpiration = GalviZa.Manager.BusinessLogic.TokenExpiration;
using TokenUsage = GalviZa.Manager.BusinessLogic.TokenUsage;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// A client as the console's API sends and receives it (Client.ToDto fills it).
    /// DPoPClockSkew is in seconds.
    /// </summary>
    public class ClientDto
    {
        public string Id { get; set; }
        public GenericClientType ClientType { get; set; }
        public bool Enabled { get; set; }
        public bool NonEditable { get; set; }
        public string ClientId { get; set; }
        public string ProtocolType { get; set; }
        public List<SecretDto> ClientSecrets { get; set; }
        public bool RequireClientSecret { get; set; }
        public string ClientName { get; set; }
        public string Description { get; set; }
        public string ClientUri { get; set; }
        public string LogoUri { get; set; }
        public bool RequireConsent { get; set; }
        public bool AllowRememberConsent { get; set; }
        /// <summary>
        /// The nullable lifetimes and flags let a client leave a setting out; null stays distinct
        /// from zero or false.
        /// </summary>
        public int? ConsentLifetime { get; set; }
        public List<string> AllowedGrantTypes { get; set; }
        public bool RequirePkce { get; set; }
        public bool AllowPlainTextPkce { get; set; }
        public bool AllowAccessTokensViaBrowser { get; set; }
        public bool RequireDPoP { get; set; }
        /// <summary>
        /// DPoPValidationMode is Duende's own enum type, unlike the three aliased enums below.
        /// </summary>
        public DPoPTokenExpirationValidationMode DPoPValidationMode { get; set; }
        public double DPoPClockSkew { get; set; }
        public string InitiateLoginUri { get; set; }
        public List<string> RedirectUris { get; set; }
        public List<string> PostLogoutRedirectUris { get; set; }
        public string FrontChannelLogoutUri { get; set; }
        public bool FrontChannelLogoutSessionRequired { get; set; }
        public string BackChannelLogoutUri { get; set; }
        public bool BackChannelLogoutSessionRequired { get; set; }
        public bool AllowOfflineAccess { get; set; }
        public List<string> AllowedScopes { get; set; }
        public bool AlwaysIncludeUserClaimsInIdToken { get; set; }
        public int IdentityTokenLifetime { get; set; }
        public List<string> AllowedIdentityTokenSigningAlgorithms { get; set; }
        public int AccessTokenLifetime { get; set; }
        public int AuthorizationCodeLifetime { get; set; }
        public int AbsoluteRefreshTokenLifetime { get; set; }
        public int SlidingRefreshTokenLifetime { get; set; }
        /// <summary>
        /// TokenUsage, TokenExpiration and AccessTokenType resolve through the using aliases to the
        /// console's enums, not the Duende.IdentityServer.Models types of the same names; removing
        /// an alias makes the name ambiguous.
        /// </summary>
        public TokenUsage RefreshTokenUsage { get; set; }
        public bool UpdateAccessTokenClaimsOnRefresh { get; set; }
        public TokenExpiration RefreshTokenExpiration { get; set; }
        public AccessTokenType AccessTokenType { get; set; }
        public bool EnableLocalLogin { get; set; }
        public List<string> IdentityProviderRestrictions { get; set; }
        public bool IncludeJwtId { get; set; }
        public List<ClaimDto> Claims { get; set; }
        public bool AlwaysSendClientClaims { get; set; }
        public string ClientClaimsPrefix { get; set; }
        public string PairWiseSubjectSalt { get; set; }
        public int? UserSSOLifetime { get; set; }
        public string UserCodeType { get; set; }
        public int? DeviceCodeLifetime { get; set; }
        public int? CibaLifetime { get; set; }
        public int? PollingInterval { get; set; }
        public bool? CoordinateLifetimeWithUserSession { get; set; }
        public bool RequirePushedAuthorization { get; set; }
        public int? PushedAuthorizationLifetime { get; set; }
        public List<string> AllowedCorsOrigins { get; set; }
        /// <summary>
        /// Properties are a list of pairs, so the same key can appear more than once.
        /// </summary>
        public List<PropertyDto> Properties { get; set; }
    }
}
