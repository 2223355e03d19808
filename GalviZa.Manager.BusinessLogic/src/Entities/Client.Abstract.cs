/*
 * Abstract client entity that holds one client's token, consent, logout, DPoP and lifetime
 * settings and converts itself to a ClientDto. A derived class supplies its default values by
 * overriding InitializeDefaults and calling it from its own constructors, because the base version
 * does nothing and no constructor here calls it. ToDto copies the settings into a new DTO and then
 * passes it to ToDtoExtended, so a derived class can add fields that the base mapping does not
 * set. Id is routed through to the base class's Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Models;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities;

public abstract class Client: BaseClient
{
    protected Client(GenericClientType clientType)
    {
        ClientType = clientType;
    }

    /// <summary>
    /// Gives each client built through this constructor a fresh GUID string as Id, e.g. 36
    /// characters with hyphens; the ClientType constructor sets no Id.
    /// </summary>
    protected Client()
    {
        Id = Guid.NewGuid().ToString();
    }
    /// <summary>
    /// Hides the inherited Id with a new declaration that reads and writes base.Id, so both views
    /// of Id share one stored value.
    /// </summary>
    public new string Id { 
        get => base.Id; 
        set => base.Id = value; 
    }
    public bool Enabled { get; set; }
    public string ClientId { get; set; }
    public string ProtocolType { get; set; }
    public ICollection<Secret> ClientSecrets { get; set; }
    public bool RequireClientSecret { get; set; }
    public string ClientName { get; set; }
    public string ClientUri { get; set; }
    public string LogoUri { get; set; }
    public bool RequireConsent { get; set; }
    public bool AllowRememberConsent { get; set; }
    public ICollection<string> AllowedGrantTypes { get; set; }
    public bool RequirePkce { get; set; }
    public bool AllowPlainTextPkce { get; set; }
    public bool AllowAccessTokensViaBrowser { get; set; }
    public bool RequireDPoP { get; set; }
    public DuendeDPoPTokenExpirationValidationMode DPoPValidationMode { get; set; }
    /// <summary>
    /// Stored as a TimeSpan but exported to the DTO as total seconds.
    /// </summary>
    public TimeSpan DPoPClockSkew { get; set; }
    public string InitiateLoginUri { get; set; }
    public ICollection<string> RedirectUris { get; set; }
    public ICollection<string> PostLogoutRedirectUris { get; set; }
    public string FrontChannelLogoutUri { get; set; }
    public bool FrontChannelLogoutSessionRequired { get; set; }
    public bool AllowOfflineAccess { get; set; }
    public ICollection<string> AllowedScopes { get; set; }
    public bool AlwaysIncludeUserClaimsInIdToken { get; set; }
    public int IdentityTokenLifetime { get; set; }
    public int AccessTokenLifetime { get; set; }
    public int AuthorizationCodeLifetime { get; set; }
    public int AbsoluteRefreshTokenLifetime { get; set; }
    public int SlidingRefreshTokenLifetime { get; set; }
    public bool UpdateAccessTokenClaimsOnRefresh { get; set; }
    public bool EnableLocalLogin { get; set; }
    public ICollection<string> IdentityProviderRestrictions { get; set; }
    public bool IncludeJwtId { get; set; }
    /// <summary>
    /// Only each claim's Type and Value reach the DTO, so other claim data such as the issuer is
    /// not exported.
    /// </summary>
    public ICollection<Claim> Claims { get; set; }
    public bool AlwaysSendClientClaims { get; set; }
    public string ClientClaimsPrefix { get; set; }
    public ICollection<string> AllowedCorsOrigins { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Entries whose key starts with the application-property prefix stay here but are left out of
    /// the ToDto output.
    /// </summary>
    public IDictionary<string, string> Properties { get; set; }
    public string PairWiseSubjectSalt { get; set; }
    public int? ConsentLifetime { get; set; }
    public bool BackChannelLogoutSessionRequired { get; set; }
    public string BackChannelLogoutUri { get; set; }
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
    public DateTime LastAccessed { get; set; }
    public int? UserSsoLifetime { get; set; }
    public string UserCodeType { get; set; }
    public int DeviceCodeLifetime { get; set; }
    public bool NonEditable { get; set; }
    
    public ICollection<string> AllowedIdentityTokenSigningAlgorithms { get; set; }
    
    
    public TokenExpiration RefreshTokenExpiration { get; set; }
    public AccessTokenType AccessTokenType { get; set; }
    public TokenUsage RefreshTokenUsage { get; set; }
    public string NormalizedClientId { get; set; }
    public string NormalizedClientName { get; set; }
    public bool? CoordinateLifetimeWithUserSession { get; set; }
    
    public bool RequirePushedAuthorization { get; set; }
    public int? PushedAuthorizationLifetime { get; set; }

    public GenericClientType ClientType { get; set; }
    
    /// <summary>
    /// Empty hook. A derived class overrides it to seed property values and must call it itself.
    /// </summary>
    protected virtual void InitializeDefaults()
    {
        
    }
    
    /// <summary>
    /// Builds a fresh ClientDto field by field. Collections go through ToList, so the DTO gets new
    /// list objects, and a null source collection stays null because of the null-conditional
    /// access. DPoPClockSkew becomes a number of seconds, e.g. a 5-minute skew gives 300. Created,
    /// Updated, LastAccessed and the two normalized name fields are not copied.
    /// </summary>
    public virtual ClientDto ToDto()
    {
        // Property keys are matched against the prefix ignoring case, so an upper-case key with
        // that prefix is also dropped. Secrets are mapped with ToDto(false), and claims keep only
        // their type and value.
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
            InitiateLoginUri = InitiateLoginUri,
            AllowedCorsOrigins = AllowedCorsOrigins?.ToList(),
            AllowedGrantTypes = AllowedGrantTypes?.ToList(),
            AllowedIdentityTokenSigningAlgorithms = AllowedIdentityTokenSigningAlgorithms?.ToList(),
            AllowedScopes = AllowedScopes?.ToList(),
            AllowOfflineAccess = AllowOfflineAccess,
            
            // Filter out application properties so they do not get in the way of how things work.
            Properties =  Properties?.Where(x => !x.Key.StartsWith("urn:com:renvirex:application:property:", StringComparison.OrdinalIgnoreCase)).Select(x => new PropertyDto() { Key = x.Key, Value = x.Value }).ToList(),
            ClientId = ClientId,
            Description = Description,
            AllowPlainTextPkce = AllowPlainTextPkce,
            AllowRememberConsent = AllowRememberConsent,
            AlwaysIncludeUserClaimsInIdToken = AlwaysIncludeUserClaimsInIdToken,
            AlwaysSendClientClaims = AlwaysSendClientClaims,
            AuthorizationCodeLifetime = AuthorizationCodeLifetime,
            BackChannelLogoutSessionRequired = BackChannelLogoutSessionRequired,
            BackChannelLogoutUri = BackChannelLogoutUri,
            Claims = Claims?.Select(x => new ClaimDto() { Type = x.Type, Value = x.Value }).ToList(),
            ClientClaimsPrefix = ClientClaimsPrefix,
            ClientName = ClientName,
            ClientSecrets = ClientSecrets?.Select(x => x.ToDto(false)).ToList(),
            ClientType = ClientType,
            ClientUri = ClientUri,
            ConsentLifetime = ConsentLifetime,
            DeviceCodeLifetime = DeviceCodeLifetime,
            EnableLocalLogin = EnableLocalLogin,
            Enabled = Enabled,
            NonEditable = NonEditable,
            FrontChannelLogoutSessionRequired = FrontChannelLogoutSessionRequired,
            FrontChannelLogoutUri = FrontChannelLogoutUri,
            IdentityProviderRestrictions = IdentityProviderRestrictions?.ToList(),
            IdentityTokenLifetime = IdentityTokenLifetime,
            IncludeJwtId = IncludeJwtId,
            LogoUri = LogoUri,
            PairWiseSubjectSalt = PairWiseSubjectSalt,
            PostLogoutRedirectUris = PostLogoutRedirectUris?.ToList(),
            ProtocolType = ProtocolType,
            RedirectUris = RedirectUris?.ToList(),
            RefreshTokenExpiration = RefreshTokenExpiration,
            RefreshTokenUsage = RefreshTokenUsage,
            RequireClientSecret = RequireClientSecret,
            RequireConsent = RequireConsent,
            RequirePkce = RequirePkce,
            SlidingRefreshTokenLifetime = SlidingRefreshTokenLifetime,
            UpdateAccessTokenClaimsOnRefresh = UpdateAccessTokenClaimsOnRefresh,
            UserCodeType = UserCodeType,
            UserSSOLifetime = UserSsoLifetime,
            RequirePushedAuthorization = RequirePushedAuthorization,
            PushedAuthorizationLifetime = PushedAuthorizationLifetime,
            CoordinateLifetimeWithUserSession = CoordinateLifetimeWithUserSession
            
        };
        // ToDtoExtended runs after the base mapping, so an override can add new fields or
        // overwrite any value set above; its return value replaces dto.
        dto = ToDtoExtended(dto);
        return dto;
    }
    
    /// <summary>
    /// The default extension returns the DTO unchanged.
    /// </summary>
    protected virtual ClientDto ToDtoExtended(ClientDto dto) => dto;
}
