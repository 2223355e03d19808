using GalviZa.Manager.BusinessLogic.Entities.Services;
using Duende.IdentityServer.EntityFramework.Entities;
using System;
using System.Linq;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;

/// <summary>
/// Extension methods that turn the tool's service models into IdentityServer store entities. Each
/// call builds new entities, and a null child list stays null on the entity rather than becoming
/// empty.
/// </summary>
public static class DuendeDomainMappers
{
    /// <summary>
    /// Builds a new database entity with no Id, so saving it inserts a row rather than updating an
    /// existing one.
    /// </summary>
    public static global::Duende.IdentityServer.EntityFramework.Entities.IdentityResource? ToDuendeEntity(this Entities.Services.IdentityResource resource)
    {
        // Only Emphasize and ShowInDiscoveryDocument get defaults when unset (false and true); the
        // other flags copy straight across. A null resource still throws on the first member read,
        // because the null-conditional reads come later in the initializer.
        var dupeResource = new global::Duende.IdentityServer.EntityFramework.Entities.IdentityResource
        {
            Enabled = resource.Enabled,
            Name = resource.Name,
            DisplayName = resource.DisplayName,
            Description = resource.Description,
            Required = resource.Required,
            Emphasize = resource?.Emphasize ?? false,
            ShowInDiscoveryDocument = resource?.ShowInDiscoveryDocument ?? true,
            UserClaims = resource?.UserClaims?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.IdentityResourceClaim { Type = x }).ToList(),
            Properties = resource?.Properties?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.IdentityResourceProperty { Key = x.Key, Value = x.Value }).ToList(),
            Created = DateTime.UtcNow,
            NonEditable = resource.NonEditable
        };

        // Created was set to DateTime.UtcNow in the initializer, so mapping the same resource
        // twice gives two different creation times.
        return dupeResource;
    }

    /// <summary>
    /// Returns null only when the resource itself is null. The allowed signing algorithms are
    /// flattened into one comma-separated string, so ["RS256", "ES256"] is stored as "RS256,ES256".
    /// A null list stays null rather than becoming a string.
    /// </summary>
    public static global::Duende.IdentityServer.EntityFramework.Entities.ApiResource? ToDuendeEntity(this Entities.Services.ApiResource resource)
    {
        if (resource == null) return null;
        // The cast yields null unless the runtime type is DuendeApiResource, and every member read
        // below then throws; callers must pass that subtype.
        var newResource = resource as DuendeApiResource;

        // Each secret goes through ToDuendeApiSecret. Its Type loses its spaces, a null Type
        // throws, and a missing Created becomes the current UTC time.
        var dupeResource = new global::Duende.IdentityServer.EntityFramework.Entities.ApiResource
        {
            Name = newResource.Name,
            DisplayName = newResource.DisplayName,
            Description = newResource.Description,
            RequireResourceIndicator = newResource.RequireResourceIndicator,
            Enabled = newResource.Enabled,
            Scopes = newResource.Scopes?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ApiResourceScope { Scope = x }).ToList(),
            Secrets = newResource.ApiSecrets?.Select(x => x.ToDuendeApiSecret()).ToList(),
            UserClaims = newResource.UserClaims?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ApiResourceClaim { Type = x }).ToList(),
            NonEditable = newResource.NonEditable,

            AllowedAccessTokenSigningAlgorithms = newResource.AllowedAccessTokenSigningAlgorithms != null
                ? string.Join(",", newResource.AllowedAccessTokenSigningAlgorithms)
                : null,
            Properties = newResource?.Properties?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ApiResourceProperty { Key = x.Key, Value = x.Value }).ToList()
        };

        // Neither Id nor Created is copied, so the entity keeps its own defaults for both.
        return dupeResource;
    }

    /// <summary>
    /// Copies every DuendeClient setting onto the store entity. AccessTokenType,
    /// RefreshTokenExpiration and RefreshTokenUsage are stored as their underlying integer values.
    /// The allowed identity token signing algorithms are joined with commas, as for API resources.
    /// </summary>
    public static global::Duende.IdentityServer.EntityFramework.Entities.Client? ToDuendeEntity(this Entities.Services.Client client)
    {
        if (client == null) return null;
        // Only a DuendeClient maps; any other Client subtype makes the cast null and the
        // initializer throws on the first member read.
        var newClient = client as DuendeClient;

        // Each collection becomes new child rows that carry only their value, such as a grant type
        // or a redirect URI. A null collection on the client leaves the entity's collection null.
        var dupeClient = new global::Duende.IdentityServer.EntityFramework.Entities.Client
        {
            ClientId = newClient.ClientId,
            ClientName = newClient.ClientName,
            Enabled = newClient.Enabled,
            AllowedGrantTypes = newClient.AllowedGrantTypes?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientGrantType { GrantType = x }).ToList(),
            AbsoluteRefreshTokenLifetime = newClient.AbsoluteRefreshTokenLifetime,
            AccessTokenLifetime = newClient.AccessTokenLifetime,
            AccessTokenType = (int)newClient.AccessTokenType,
            AllowAccessTokensViaBrowser = newClient.AllowAccessTokensViaBrowser,
            AllowOfflineAccess = newClient.AllowOfflineAccess,
            AllowPlainTextPkce = newClient.AllowPlainTextPkce,
            EnableLocalLogin = newClient.EnableLocalLogin,
            IdentityTokenLifetime = newClient.IdentityTokenLifetime,
            AllowedScopes = newClient.AllowedScopes?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientScope { Scope = x }).ToList(),
            ClientSecrets = newClient.ClientSecrets?.Select(x => x.ToDuendeClientSecret()).ToList(),
            AlwaysSendClientClaims = newClient.AlwaysSendClientClaims,
            AllowRememberConsent = newClient.AllowRememberConsent,
            AllowedCorsOrigins = newClient.AllowedCorsOrigins?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientCorsOrigin { Origin = x }).ToList(),
            AlwaysIncludeUserClaimsInIdToken = newClient.AlwaysIncludeUserClaimsInIdToken,
            AuthorizationCodeLifetime = newClient.AuthorizationCodeLifetime,
            Claims = newClient.Claims?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientClaim { Type = x.Type, Value = x.Value }).ToList(),
            ClientClaimsPrefix = newClient.ClientClaimsPrefix,
            ClientUri = newClient.ClientUri,
            FrontChannelLogoutSessionRequired = newClient.FrontChannelLogoutSessionRequired,
            FrontChannelLogoutUri = newClient.FrontChannelLogoutUri,
            IdentityProviderRestrictions = newClient.IdentityProviderRestrictions?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientIdPRestriction { Provider = x }).ToList(),
            IncludeJwtId = newClient.IncludeJwtId,
            LogoUri = newClient.LogoUri,
            PostLogoutRedirectUris = newClient.PostLogoutRedirectUris?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientPostLogoutRedirectUri { PostLogoutRedirectUri = x }).ToList(),
            ProtocolType = newClient.ProtocolType,
            RedirectUris = newClient.RedirectUris?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientRedirectUri { RedirectUri = x }).ToList(),
            RefreshTokenExpiration = (int)newClient.RefreshTokenExpiration,
            RefreshTokenUsage = (int)newClient.RefreshTokenUsage,
            RequireClientSecret = newClient.RequireClientSecret,
            RequireConsent = newClient.RequireConsent,
            RequirePkce = newClient.RequirePkce,
            SlidingRefreshTokenLifetime = newClient.SlidingRefreshTokenLifetime,
            UpdateAccessTokenClaimsOnRefresh = newClient.UpdateAccessTokenClaimsOnRefresh,
            BackChannelLogoutUri = newClient.BackChannelLogoutUri,
            Description = newClient.Description,
            ConsentLifetime = newClient.ConsentLifetime,
            PairWiseSubjectSalt = newClient.PairWiseSubjectSalt,
            BackChannelLogoutSessionRequired = newClient.BackChannelLogoutSessionRequired,
            Properties = newClient.Properties?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientProperty { Key = x.Key, Value = x.Value }).ToList(),
            UserSsoLifetime = newClient.UserSsoLifetime,
            Updated = newClient.Updated,
            LastAccessed = newClient.LastAccessed,
            DeviceCodeLifetime = newClient.DeviceCodeLifetime,
            UserCodeType = newClient.UserCodeType,
            NonEditable = newClient.NonEditable,

            AllowedIdentityTokenSigningAlgorithms = newClient.AllowedIdentityTokenSigningAlgorithms != null
                ? string.Join(",", newClient.AllowedIdentityTokenSigningAlgorithms)
                : null,

            CibaLifetime = newClient.CibaLifetime,
            PollingInterval = newClient.PollingInterval,
            InitiateLoginUri = newClient.InitiateLoginUri,
            RequireDPoP = newClient.RequireDPoP,
            DPoPValidationMode = newClient.DPoPValidationMode,
            DPoPClockSkew = newClient.DPoPClockSkew
        };

        // Updated and LastAccessed come from the source client, while Id and Created are not
        // copied.
        return dupeClient;
    }

    /// <summary>
    /// Copies the grant field by field with no defaults; Data stays in whatever serialized form the
    /// source holds.
    /// </summary>
    public static global::Duende.IdentityServer.EntityFramework.Entities.PersistedGrant ToDuendeEntity(this Entities.Services.PersistedGrant grant)
    {
        return new global::Duende.IdentityServer.EntityFramework.Entities.PersistedGrant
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
            Data = grant.Data,
        };
    }

    /// <summary>
    /// Unlike identity resources, Created is not set here, so it keeps the entity's own default. A
    /// null scope throws on the first member read.
    /// </summary>
    public static global::Duende.IdentityServer.EntityFramework.Entities.ApiScope? ToDuendeEntity(this Entities.Services.Scope scope)
    {
        var dupeScope = new global::Duende.IdentityServer.EntityFramework.Entities.ApiScope
        {
            Description = scope.Description,
            DisplayName = scope.DisplayName,
            Emphasize = scope.Emphasize,
            Name = scope.Name,
            Required = scope.Required,
            ShowInDiscoveryDocument = scope.ShowInDiscoveryDocument,
            UserClaims = scope.UserClaims?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ApiScopeClaim { Type = x }).ToList(),
            Properties = scope?.Properties?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ApiScopeProperty { Key = x.Key, Value= x.Value }).ToList(),
        };

        // Id is not copied, as in the resource and client mappers.
        return dupeScope;
    }

    /// <summary>
    /// Copies key material unchanged; DataProtected reports whether Data is already protected, and
    /// this mapper neither protects nor unprotects it.
    /// </summary>
    public static global::Duende.IdentityServer.EntityFramework.Entities.Key ToDuendeEntity(this Entities.Services.SerializedKey key)
    {
        return new global::Duende.IdentityServer.EntityFramework.Entities.Key
        {
            // Unlike the resource, client and scope mappers, this one carries over the key's Id.
            Id = key.Id,
            Version = key.Version,
            Algorithm = key.Algorithm,
            Created = key.Created,
            IsX509Certificate = key.IsX509Certificate,
            DataProtected = key.DataProtected,
            Data = key.Data,
        };
    }

    /// <summary>
    /// Maps the other way, from a stored client secret back to the tool's secret, keeping Created
    /// as stored.
    /// </summary>
    public static GalviZa.Manager.BusinessLogic.Entities.Services.Secret? ToDuendeClientServiceSecret(this ClientSecret clientSecret)
    {
        // This never returns null, whatever the return type says: a null clientSecret throws on
        // the first member read. Type comes back as stored, without the spaces that were stripped
        // on the way in.
        return new GalviZa.Manager.BusinessLogic.Entities.Services.Secret
        {
            Id = clientSecret.Id,
            Type = clientSecret.Type,
            Value = clientSecret.Value,
            Description = clientSecret.Description,
            Expiration = clientSecret.Expiration,
            Created = clientSecret.Created,
        };
    }

    /// <summary>
    /// Used by the API resource mapper for each secret. A missing Created is filled with the
    /// current UTC time, so the stored secret is dated to when it was mapped.
    /// </summary>
    public static ApiResourceSecret ToDuendeApiSecret(this Entities.Services.Secret secret)
    {
        // Secret types are stored with every space removed, so "Shared Secret" becomes
        // "SharedSecret"; a null Type throws here, unlike the client secret mapper.
        var secretType = secret.Type.Replace(" ", "");
        return new ApiResourceSecret
        {
            Id = secret.Id,
            Type = secretType,
            Value = secret.Value,
            Description = secret.Description,
            Expiration = secret.Expiration,
            Created = secret.Created ?? DateTime.UtcNow
        };
    }

    /// <summary>
    /// Used by the client mapper for each client secret. Created gets the same default as for API
    /// secrets.
    /// </summary>
    public static ClientSecret ToDuendeClientSecret(this Entities.Services.Secret secret)
    {
        // Spaces are stripped as for API secrets, but a null Type passes through as null instead
        // of throwing.
        var secretType = secret.Type?.Replace(" ", "");
        return new ClientSecret
        {
            Id = secret.Id,
            Type = secretType,
            Value = secret.Value,
            Description = secret.Description,
            Expiration = secret.Expiration,
            Created = secret.Created ?? DateTime.UtcNow
        };
    }
}
