/*
 * Converts the manager's domain models into Duende IdentityServer Entity Framework entities, as
 * extension methods on the domain types. The models are identity resources, API resources,
 * clients, persisted grants, API scopes, signing keys and secrets. Each method builds a new entity
 * by copying scalar properties and turning string lists or key-value properties into lists of
 * child entities; a child list stays null when its source is null. The API resource and client
 * mappers call the secret converters for each secret, so space stripping of secret types and
 * default creation times apply there too. The aliases separate same-named types: Client,
 * ApiResource, PersistedGrant and Secret mean domain types, while ClientSecret means the Duende
 * entity.
 */
using System.Security.Claims;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Duende.IdentityServer.EntityFramework.Entities;
using ApiResource = GalviZa.Manager.BusinessLogic.Entities.Services.ApiResource;
using Client = GalviZa.Manager.BusinessLogic.Entities.Client;
using ClientSecret = Duende.IdentityServer.EntityFramework.Entities.ClientSecret;
using PersistedGrant = GalviZa.Manager.BusinessLogic.Entities.Services.PersistedGrant;
using Secret = GalviZa.Manager.BusinessLogic.Entities.Services.Secret;
using DuendeApiResourceEntity = Duende.IdentityServer.EntityFramework.Entities.ApiResource;
using DuendeClientEntity = Duende.IdentityServer.EntityFramework.Entities.Client;
using DuendeLifecycleEntity = Duende.IdentityServer.EntityFramework.Entities.Key;
using DuendePersistedGrantEntity = Duende.IdentityServer.EntityFramework.Entities.PersistedGrant;
using DuendeScopeEntity = Duende.IdentityServer.EntityFramework.Entities.ApiScope;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;

/// <summary>
/// Holds no state; every method reads only its argument and returns a newly built object.
/// </summary>
public static class DuendeDomainMappers
{
    /// <summary>
    /// Has no null guard, so a null resource throws on the first property read instead of returning
    /// null as the API resource and client mappers do.
    /// </summary>
    public static global::Duende.IdentityServer.EntityFramework.Entities.IdentityResource ToDuendeEntity(this GalviZa.Manager.BusinessLogic.Entities.Services.IdentityResource resource)
    {
        // Created is stamped with the current UTC time rather than copied, so mapping the same
        // resource twice yields different Created values.
        var entity = new global::Duende.IdentityServer.EntityFramework.Entities.IdentityResource
        {
            // Each claim string becomes one IdentityResourceClaim, and each property pair becomes
            // one IdentityResourceProperty; the null-conditional keeps a null source as a null
            // list rather than an empty one.
            Enabled = resource.Enabled,
            Name = resource.Name,
            DisplayName = resource.DisplayName,
            Description = resource.Description,
            Required = resource.Required,
            Emphasize = resource.Emphasize,
            ShowInDiscoveryDocument = resource.ShowInDiscoveryDocument,
            UserClaims = resource.UserClaims?
                                 .Select(x => new IdentityResourceClaim { Type = x }).ToList(),
            Properties = resource.Properties?
                                 .Select(x => new IdentityResourceProperty { Key = x.Key, Value = x.Value }).ToList(),
            Created = DateTime.UtcNow,
            NonEditable = resource.NonEditable
        };
        return entity;
    }

    /// <summary>
    /// Returns null for a null resource, so callers mapping optional resources need no check of
    /// their own.
    /// </summary>
    public static DuendeApiResourceEntity ToDuendeEntity(this ApiResource resource)
    {
        if (resource == null)
        {
            return null;
        }

        // The resource must actually be a DuendeApiResource: for any other ApiResource subtype the
        // cast yields null, and the first property read below throws.
        var duendeService = resource as DuendeApiResource;
        // Secrets go through ToDuendeApiSecret, which strips spaces from each type. Signing
        // algorithms are stored as one comma-joined string: ["RS256","ES256"] becomes
        // "RS256,ES256", an empty list becomes "", and null stays null.
        var entity = new DuendeApiResourceEntity
        {
            Name = duendeService.Name,
            DisplayName = duendeService.DisplayName,
            Description = duendeService.Description,
            RequireResourceIndicator = duendeService.RequireResourceIndicator,
            Enabled = duendeService.Enabled,
            Scopes = duendeService.Scopes?
                                  .Select(x => new ApiResourceScope
                                  {
                                      Scope = x
                                  }).ToList(),
            Secrets = duendeService.ApiSecrets?
                                   .Select(x => x.ToDuendeApiSecret())
                                   .ToList(),
            UserClaims = duendeService.UserClaims?
                                      .Select(x => new ApiResourceClaim { Type = x })
                                      .ToList(),
            NonEditable = duendeService.NonEditable,
            AllowedAccessTokenSigningAlgorithms = duendeService.AllowedAccessTokenSigningAlgorithms != null ? String.Join(",", duendeService.AllowedAccessTokenSigningAlgorithms) : null,
            Properties = duendeService.Properties?
                                  .Select(x => new ApiResourceProperty { Key = x.Key, Value = x.Value })
                                  .ToList()
        };

        return entity;
    }

    /// <summary>
    /// Maps every client setting onto the flat Duende client entity, expanding each string
    /// collection into its own child entity rows.
    /// </summary>
    public static DuendeClientEntity ToDuendeEntity(this Client client)
    {
        // A null client maps to null instead of throwing.
        if (client == null)
        {
            return null;
        }


        // The client must be a DuendeClient; any other Client subtype leaves this null and makes
        // the initializer throw.
        var duendeService = client as DuendeClient;
        // Enum settings (access token type, refresh token expiration and usage, DPoP validation
        // mode) are stored by their integer values. Claims keep both type and value. Secrets pass
        // through ToDuendeClientSecret. Identity token signing algorithms are comma-joined the
        // same way as in the API resource mapper. Updated and LastAccessed are copied, not
        // stamped.
        var entity = new DuendeClientEntity
        {
            ClientId = duendeService.ClientId,
            ClientName = duendeService.ClientName,
            Enabled = duendeService.Enabled,
            AllowedGrantTypes = duendeService.AllowedGrantTypes?
                                             .Select(x => new ClientGrantType { GrantType = x })
                                             .ToList(),
            AbsoluteRefreshTokenLifetime = duendeService.AbsoluteRefreshTokenLifetime,
            AccessTokenLifetime = duendeService.AccessTokenLifetime,
            AccessTokenType = (int)duendeService.AccessTokenType,
            AllowAccessTokensViaBrowser = duendeService.AllowAccessTokensViaBrowser,
            AllowOfflineAccess = duendeService.AllowOfflineAccess,
            AllowPlainTextPkce = duendeService.AllowPlainTextPkce,
            EnableLocalLogin = duendeService.EnableLocalLogin,
            IdentityTokenLifetime = duendeService.IdentityTokenLifetime,
            AllowedScopes = duendeService.AllowedScopes?
                                         .Select(x => new ClientScope { Scope = x })
                                         .ToList(),
            ClientSecrets = duendeService.ClientSecrets?
                                         .Select(x => x.ToDuendeClientSecret())
                                         .ToList(),
            AlwaysSendClientClaims = duendeService.AlwaysSendClientClaims,
            AllowRememberConsent = duendeService.AllowRememberConsent,
            AllowedCorsOrigins = duendeService.AllowedCorsOrigins?
                                             .Select(x => new ClientCorsOrigin { Origin = x })
                                             .ToList(),
            AlwaysIncludeUserClaimsInIdToken = duendeService.AlwaysIncludeUserClaimsInIdToken,
            AuthorizationCodeLifetime = duendeService.AuthorizationCodeLifetime,
            Claims = duendeService.Claims?
                                  .Select(x => new ClientClaim { Type = x.Type, Value = x.Value })
                                  .ToList(),
            ClientClaimsPrefix = duendeService.ClientClaimsPrefix,
            ClientUri = duendeService.ClientUri,
            FrontChannelLogoutSessionRequired = duendeService.FrontChannelLogoutSessionRequired,
            FrontChannelLogoutUri = duendeService.FrontChannelLogoutUri,
            IdentityProviderRestrictions = duendeService.IdentityProviderRestrictions?
                                                        .Select(x => new ClientIdPRestriction { Provider = x })
                                                        .ToList(),
            IncludeJwtId = duendeService.IncludeJwtId,
            LogoUri = duendeService.LogoUri,
            PostLogoutRedirectUris = duendeService.PostLogoutRedirectUris?
                                                  .Select(x => new ClientPostLogoutRedirectUri { PostLogoutRedirectUri = x })
                                                  .ToList(),
            ProtocolType = duendeService.ProtocolType,
            RedirectUris = duendeService.RedirectUris?
                                        .Select(x => new ClientRedirectUri { RedirectUri = x })
                                        .ToList(),
            RefreshTokenExpiration = (int)duendeService.RefreshTokenExpiration,
            RefreshTokenUsage = (int)duendeService.RefreshTokenUsage,
            RequireClientSecret = duendeService.RequireClientSecret,
            RequireConsent = duendeService.RequireConsent,
            RequirePkce = duendeService.RequirePkce,
            SlidingRefreshTokenLifetime = duendeService.SlidingRefreshTokenLifetime,
            UpdateAccessTokenClaimsOnRefresh = duendeService.UpdateAccessTokenClaimsOnRefresh,
            BackChannelLogoutUri = duendeService.BackChannelLogoutUri,
            Description = duendeService.Description,
            ConsentLifetime = duendeService.ConsentLifetime,
            PairWiseSubjectSalt = duendeService.PairWiseSubjectSalt,
            BackChannelLogoutSessionRequired = duendeService.BackChannelLogoutSessionRequired,
            Properties = duendeService.Properties?
                                      .Select(x => new ClientProperty { Key = x.Key, Value = x.Value })
                                      .ToList(),
            UserSsoLifetime = duendeService.UserSsoLifetime,
            Updated = duendeService.Updated,
            LastAccessed = duendeService.LastAccessed,
            DeviceCodeLifetime = duendeService.DeviceCodeLifetime,
            UserCodeType = duendeService.UserCodeType,
            NonEditable = duendeService.NonEditable,
            AllowedIdentityTokenSigningAlgorithms = duendeService.AllowedIdentityTokenSigningAlgorithms != null ? String.Join(",", duendeService.AllowedIdentityTokenSigningAlgorithms) : null,
            CibaLifetime = duendeService.CibaLifetime,
            PollingInterval = duendeService.PollingInterval,
            InitiateLoginUri = duendeService.InitiateLoginUri,
            RequireDPoP = duendeService.RequireDPoP,
            DPoPValidationMode = (int)duendeService.DPoPValidationMode,
            DPoPClockSkew = duendeService.DPoPClockSkew
        };

        return entity;
    }

    /// <summary>
    /// Copies a persisted grant one field at a time, with no null guard; a null grant throws.
    /// </summary>
    public static DuendePersistedGrantEntity ToDuendeEntity(this PersistedGrant grant)
    {
        // Data is assigned as-is without re-serialization, so the entity holds exactly what the
        // domain grant carried.
        return new DuendePersistedGrantEntity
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
    }

    /// <summary>
    /// Maps an API scope; like the identity resource mapper, it has no null guard and leaves null
    /// claim or property sources as null lists.
    /// </summary>
    public static DuendeScopeEntity ToDuendeEntity(this Scope scope)
    {
        // Unlike the identity resource mapper, no Created or NonEditable value is set here, so
        // those keep the entity's defaults.
        var entity = new DuendeScopeEntity
        {
            Description = scope.Description,
            DisplayName = scope.DisplayName,
            Emphasize = scope.Emphasize,
            Name = scope.Name,
            Required = scope.Required,
            ShowInDiscoveryDocument = scope.ShowInDiscoveryDocument,
            UserClaims = scope.UserClaims?
                              .Select(x => new ApiScopeClaim { Type = x }).ToList(),
            Properties = scope.Properties?
                              .Select(x => new ApiScopeProperty { Key = x.Key, Value = x.Value }).ToList()
        };
        return entity;
    }

    /// <summary>
    /// Maps a serialized signing key onto Duende's Key entity; a null key throws on the first
    /// property read.
    /// </summary>
    public static DuendeLifecycleEntity ToDuendeEntity(this SerializedKey key)
    {
        // Id, Version and Created are carried over rather than regenerated, so the stored key
        // keeps its original identity and age. The DataProtected flag travels with Data, which is
        // copied unchanged.
        return new DuendeLifecycleEntity
        {
            Id = key.Id,
            Version = key.Version,
            Algorithm = key.Algorithm,
            Created = key.Created,
            IsX509Certificate = key.IsX509Certificate,
            DataProtected = key.DataProtected,
            Data = key.Data
        };
    }

    /// <summary>
    /// Goes the other way, from a stored Duende client secret back to a domain Secret. The type is
    /// copied unchanged and no creation time is filled in.
    /// </summary>
    public static Secret ToDuendeClientServiceSecret(this ClientSecret clientSecret)
    {
        return new Secret
        {
            Id = clientSecret.Id,
            Type = clientSecret.Type,
            Value = clientSecret.Value,
            Description = clientSecret.Description,
            Expiration = clientSecret.Expiration,
            Created = clientSecret.Created
        };
    }

    /// <summary>
    /// Converts a domain secret into an API resource secret for use in ToDuendeEntity(ApiResource).
    /// </summary>
    public static ApiResourceSecret ToDuendeApiSecret(this Secret secret)
    {
        // Type must be non-null here, since Replace is called without a null check. Spaces are
        // removed, so "Shared Secret" becomes "SharedSecret".
        var type = secret.Type.Replace(" ", "");
        // A missing creation time defaults to the current UTC time, so every stored secret gets a
        // Created value.
        return new ApiResourceSecret
        {
            Id = secret.Id,
            Type = type,
            Value = secret.Value,
            Description = secret.Description,
            Expiration = secret.Expiration,
            Created = secret.Created ?? DateTime.UtcNow
        };
    }

    /// <summary>
    /// Converts a domain secret into a Duende client secret for use in ToDuendeEntity(Client).
    /// </summary>
    public static ClientSecret ToDuendeClientSecret(this Secret secret)
    {
        // Unlike ToDuendeApiSecret, a null Type is allowed here and stays null; otherwise all
        // spaces are stripped, as in "Shared Secret" becoming "SharedSecret".
        var type = secret.Type?.Replace(" ", "");
        // Created falls back to the current UTC time when the domain secret has none, and all
        // other fields are copied as-is.
        return new ClientSecret
        {
            Id = secret.Id,
            Type = type,
            Value = secret.Value,
            Description = secret.Description,
            Expiration = secret.Expiration,
            Created = secret.Created ?? DateTime.UtcNow
        };
    }
}
