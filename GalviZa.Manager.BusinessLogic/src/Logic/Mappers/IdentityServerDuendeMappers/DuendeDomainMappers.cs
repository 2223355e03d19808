/*
 * Converts the application's service-layer entities into Duende IdentityServer Entity Framework
 * entities, and converts a Duende client secret back into a service-layer secret. Each
 * ToDuendeEntity extension builds a new Duende entity by copying fields one to one. String
 * collections become lists of child entities, and key/value pairs become property entities. The
 * ApiResource and Client mappers downcast to Duende-specific subclasses and hand secrets to
 * ToDuendeApiSecret or ToDuendeClientSecret. A null source collection stays null on the result
 * because the null-conditional operator short-circuits the whole Select/ToList chain, and the
 * methods share no state.
 */
using System.Linq;
using Duende.IdentityServer.EntityFramework.Entities;


namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;

public static class DuendeDomainMappers
{
    /// <summary>
    /// Expects a non-null resource, since its members are read straight away. Created is stamped
    /// with the current UTC time on every call rather than taken from the source, so mapping the
    /// same resource twice gives two different Created values.
    /// </summary>
    public static IdentityResource ToDuendeEntity(this Entities.Services.IdentityResource resource)
    {
        var duende = new IdentityResource
        {
            Enabled = resource.Enabled,
            Name = resource.Name,
            DisplayName = resource.DisplayName,
            Description = resource.Description,
            Required = resource.Required,
            Emphasize = resource.Emphasize,
            ShowInDiscoveryDocument = resource.ShowInDiscoveryDocument,
            UserClaims = resource.UserClaims?.Select(x => new IdentityResourceClaim { Type = x }).ToList(),
            Properties = resource.Properties?.Select(x => new IdentityResourceProperty { Key = x.Key, Value = x.Value }).ToList(),
            Created = System.DateTime.UtcNow,
            NonEditable = resource.NonEditable
        };
            
        return duende;
    }
    
    /// <summary>
    /// A null resource returns null instead of throwing.
    /// </summary>
    public static ApiResource? ToDuendeEntity(this Entities.Services.ApiResource resource)
    {
        if (resource == null)
        {
            return null;
        }
        
        // The argument must really be a DuendeApiResource. The as-cast gives null for any other
        // ApiResource subtype, and reading duendeResource's members below would then throw
        // NullReferenceException.
        var duendeResource = resource as Entities.Services.DuendeApiResource;
        
        // The signing algorithms are stored as one comma-separated string, so ["RS256", "ES256"]
        // becomes "RS256,ES256". A null collection stays null and an empty one becomes an empty
        // string. Each secret goes through ToDuendeApiSecret, which strips spaces from its type
        // and fills in a missing Created.
        var duende = new ApiResource
        {
            Name = duendeResource.Name,
            DisplayName = duendeResource.DisplayName,
            Description = duendeResource.Description,
            RequireResourceIndicator = duendeResource.RequireResourceIndicator,
            Enabled = duendeResource.Enabled,
            Scopes = duendeResource.Scopes?.Select(x => new ApiResourceScope { Scope = x }).ToList(),
            Secrets = duendeResource.ApiSecrets?.Select(x => x.ToDuendeApiSecret()).ToList(),
            UserClaims = duendeResource.UserClaims?.Select(x => new ApiResourceClaim{ Type = x }).ToList(),
            NonEditable = duendeResource.NonEditable,
            AllowedAccessTokenSigningAlgorithms = duendeResource.AllowedAccessTokenSigningAlgorithms != null ? string.Join(",", duendeResource.AllowedAccessTokenSigningAlgorithms) : null,
            Properties = duendeResource.Properties?.Select(x => new ApiResourceProperty { Key = x.Key, Value = x.Value }).ToList()
        };
            
        return duende;
    }
    
    /// <summary>
    /// A null client returns null, as the ApiResource overload does.
    /// </summary>
    public static Client? ToDuendeEntity(this Entities.Services.Client client)
    {
        if (client == null)
        {
            return null;
        }
        
        // Like the ApiResource mapper, this needs a DuendeClient instance. Otherwise the as-cast
        // yields null and the initializer below throws on its first member read.
        var duendeClient = client as Entities.Services.DuendeClient;
        
        // AccessTokenType, RefreshTokenExpiration and RefreshTokenUsage are cast to int because
        // the EF entity holds their numeric values. Claims keep both Type and Value, and CORS
        // origins, redirect URIs and IdP restrictions each become one child row per string.
        // Updated and LastAccessed are copied from the source, but Created is not assigned here,
        // unlike in the IdentityResource mapper.
        var duende = new Client
        {
            ClientId = duendeClient.ClientId,
            ClientName = duendeClient.ClientName,
            Enabled = duendeClient.Enabled,
            AllowedGrantTypes = duendeClient.AllowedGrantTypes?.Select(x => new ClientGrantType{ GrantType = x }).ToList(),
            AbsoluteRefreshTokenLifetime = duendeClient.AbsoluteRefreshTokenLifetime,
            AccessTokenLifetime = duendeClient.AccessTokenLifetime,
            AccessTokenType = (int)duendeClient.AccessTokenType,
            AllowAccessTokensViaBrowser = duendeClient.AllowAccessTokensViaBrowser,
            AllowOfflineAccess = duendeClient.AllowOfflineAccess,
            AllowPlainTextPkce = duendeClient.AllowPlainTextPkce,
            EnableLocalLogin = duendeClient.EnableLocalLogin,
            IdentityTokenLifetime = duendeClient.IdentityTokenLifetime,
            AllowedScopes = duendeClient.AllowedScopes?.Select(x => new ClientScope { Scope = x }).ToList(),
            ClientSecrets = duendeClient.ClientSecrets?.Select(x => x.ToDuendeClientSecret()).ToList(),
            AlwaysSendClientClaims = duendeClient.AlwaysSendClientClaims,
            AllowRememberConsent = duendeClient.AllowRememberConsent,
            AllowedCorsOrigins = duendeClient.AllowedCorsOrigins?.Select(x => new ClientCorsOrigin{ Origin = x }).ToList(),
            AlwaysIncludeUserClaimsInIdToken = duendeClient.AlwaysIncludeUserClaimsInIdToken,
            AuthorizationCodeLifetime = duendeClient.AuthorizationCodeLifetime,
            Claims = duendeClient.Claims?.Select(x => new ClientClaim{ Type = x.Type, Value = x.Value }).ToList(),
            ClientClaimsPrefix = duendeClient.ClientClaimsPrefix,
            ClientUri = duendeClient.ClientUri,
            FrontChannelLogoutSessionRequired = duendeClient.FrontChannelLogoutSessionRequired,
            FrontChannelLogoutUri = duendeClient.FrontChannelLogoutUri,
            IdentityProviderRestrictions = duendeClient.IdentityProviderRestrictions?.Select(x => new ClientIdPRestriction { Provider = x }).ToList(),
            IncludeJwtId = duendeClient.IncludeJwtId,
            LogoUri = duendeClient.LogoUri,
            PostLogoutRedirectUris = duendeClient.PostLogoutRedirectUris?.Select(x => new ClientPostLogoutRedirectUri { PostLogoutRedirectUri = x }).ToList(),
            ProtocolType = duendeClient.ProtocolType,
            RedirectUris = duendeClient.RedirectUris?.Select(x => new ClientRedirectUri { RedirectUri = x }).ToList(),
            RefreshTokenExpiration = (int)duendeClient.RefreshTokenExpiration,
            RefreshTokenUsage = (int)duendeClient.RefreshTokenUsage,
            RequireClientSecret = duendeClient.RequireClientSecret,
            RequireConsent = duendeClient.RequireConsent,
            RequirePkce = duendeClient.RequirePkce,
            SlidingRefreshTokenLifetime = duendeClient.SlidingRefreshTokenLifetime,
            UpdateAccessTokenClaimsOnRefresh = duendeClient.UpdateAccessTokenClaimsOnRefresh,
            BackChannelLogoutUri = duendeClient.BackChannelLogoutUri,
            Description = duendeClient.Description,
            ConsentLifetime = duendeClient.ConsentLifetime,
            PairWiseSubjectSalt = duendeClient.PairWiseSubjectSalt,
            BackChannelLogoutSessionRequired = duendeClient.BackChannelLogoutSessionRequired,
            Properties = duendeClient.Properties?.Select(x => new ClientProperty { Key = x.Key, Value = x.Value }).ToList(),
            UserSsoLifetime = duendeClient.UserSsoLifetime,
            Updated = duendeClient.Updated,
            LastAccessed = duendeClient.LastAccessed,
            DeviceCodeLifetime = duendeClient.DeviceCodeLifetime,
            UserCodeType = duendeClient.UserCodeType,
            NonEditable = duendeClient.NonEditable,
            AllowedIdentityTokenSigningAlgorithms = duendeClient.AllowedIdentityTokenSigningAlgorithms != null ? string.Join(",", duendeClient.AllowedIdentityTokenSigningAlgorithms) : null,
            CibaLifetime = duendeClient.CibaLifetime,
            PollingInterval = duendeClient.PollingInterval,
            InitiateLoginUri = duendeClient.InitiateLoginUri,
            RequireDPoP = duendeClient.RequireDPoP,
            DPoPValidationMode = duendeClient.DPoPValidationMode,
            DPoPClockSkew = duendeClient.DPoPClockSkew
        };
            
        return duende;
    }
    
    /// <summary>
    /// Copies a persisted grant field by field with no change. Data is passed through as it is, so
    /// whatever serialized form the source holds is what gets stored, and ConsumedTime and
    /// SessionId keep their null values.
    /// </summary>
    public static PersistedGrant ToDuendeEntity(this Entities.Services.PersistedGrant grant)
    {
        var duende = new PersistedGrant
        {
            Key = grant.Key,
            Type = grant.Type,
            SubjectId = grant.SubjectId,
            SessionId = grant.SessionId,
            ClientId = grant.ClientId,
            Description = grant.Description,
            CreationTime = grant.CreationTime,
            Expiration = grant.Expiration,
            ConsumedTime = grant.ConsumedTime,
            Data = grant.Data
        };
            
        return duende;
    }
    
    /// <summary>
    /// Only the fields listed are copied onto ApiScope. Any other member, such as Enabled, keeps
    /// the value the Duende entity's constructor gives it. User claims and properties follow the
    /// same null-preserving list mapping as the other mappers.
    /// </summary>
    public static ApiScope ToDuendeEntity(this Entities.Services.Scope scope)
    {
        var duende = new ApiScope
        {
            Description = scope.Description,
            DisplayName = scope.DisplayName,
            Emphasize = scope.Emphasize,
            Name = scope.Name,
            Required = scope.Required,
            ShowInDiscoveryDocument = scope.ShowInDiscoveryDocument,
            UserClaims = scope.UserClaims?.Select(x => new ApiScopeClaim{ Type = x }).ToList(),
            Properties = scope.Properties?.Select(x => new ApiScopeProperty { Key = x.Key, Value = x.Value }).ToList()
        };
            
        return duende;
    }
    
    /// <summary>
    /// Copies a signing key without touching its payload. Data is passed on exactly as stored, and
    /// the DataProtected and IsX509Certificate flags travel with it so that the reader of the key
    /// can tell how to interpret Data.
    /// </summary>
    public static Key ToDuendeEntity(this Entities.Services.SerializedKey key)
    {
        var duendeKey = new Key
        {
            Id = key.Id,
            Version = key.Version,
            Algorithm = key.Algorithm,
            Created = key.Created,
            IsX509Certificate = key.IsX509Certificate,
            DataProtected = key.DataProtected,
            Data = key.Data
        };

        return duendeKey;
    }

    /// <summary>
    /// This is the one mapping in the opposite direction, from the Duende EF ClientSecret to the
    /// service-layer Secret. Created is copied directly, so no current-time default is applied
    /// here.
    /// </summary>
    public static Entities.Services.Secret ToDuendeClientServiceSecret(this ClientSecret clientSecret)
    {
        return new Entities.Services.Secret
        {
            Id = clientSecret.Id,
            Type = clientSecret.Type,
            Value = clientSecret.Value,
            Description = clientSecret.Description,
            Expiration = clientSecret.Expiration,
            Created = clientSecret.Created
        };
    }
    
    public static ApiResourceSecret ToDuendeApiSecret(this Entities.Services.Secret secret)
    {
        // Removes every space from the type, so "Shared Secret" becomes "SharedSecret". Type is
        // dereferenced without a null check, so a null Type throws here. The client-secret mapper
        // below instead passes a null Type through.
        var type = secret.Type.Replace(" ", "");

        // When the source has no Created value, the secret is stamped with the current UTC time.
        var duendeSecret = new ApiResourceSecret
        {
            Id = secret.Id,
            Type = type,
            Value = secret.Value,
            Description = secret.Description,
            Expiration = secret.Expiration,
            Created = secret.Created ?? System.DateTime.UtcNow
        };

        return duendeSecret;
    }
    
    public static ClientSecret ToDuendeClientSecret(this Entities.Services.Secret secret)
    {
        // A null Type stays null because of the null-conditional call. Otherwise spaces are
        // removed as in ToDuendeApiSecret.
        var type = secret.Type?.Replace(" ", "");

        // As with API secrets, a missing Created falls back to the current UTC time.
        var duendeSecret = new ClientSecret
        {
            Id = secret.Id,
            Type = type,
            Value = secret.Value,
            Description = secret.Description,
            Expiration = secret.Expiration,
            Created = secret.Created ?? System.DateTime.UtcNow
        };

        return duendeSecret;
    }
}
