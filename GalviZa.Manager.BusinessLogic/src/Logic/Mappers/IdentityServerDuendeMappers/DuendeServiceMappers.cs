/*
 * Converts Duende IdentityServer Entity Framework records (the D alias) and a few local objects
 * into the business layer's service objects, all as extension methods. Mappers for stored identity
 * resources, clients and API resources also take an extended record, which supplies the Id and
 * normalized names, so callers must load both records before mapping. Child rows are flattened
 * into string lists or dictionaries, and a null child collection becomes an empty one. The
 * lightweight mappers shrink full service objects into summaries for scope views. Null input is
 * handled differently from method to method: some throw, some return null.
 */
using GalviZa.Manager.Models;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using D = Duende.IdentityServer.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;

public static class DuendeServiceMappers
{
    #region Service to Service Mappers

    /// <summary>
    /// Name, flags, claims and properties come from the Duende record, while Id and NormalizedName
    /// come only from the extended record.
    /// </summary>
    public static Entities.Services.IdentityResource ToDuendeService(this D.IdentityResource resource, ExtendedIdentityResource extendedResource)
    {
        // Either argument being null throws an ArgumentNullException with no parameter name, so
        // the message does not say which one was missing.
        if (resource == null || extendedResource == null)
        {
            throw new ArgumentNullException();
        }

        // Each claim row is reduced to its Type string, so rows "name" and "email" become ["name",
        // "email"]. ToDictionary throws if two property rows share a key.
        return new DuendeIdentityResource
        {
            Name = resource.Name,
            DisplayName = resource.DisplayName,
            Description = resource.Description,
            Enabled = resource.Enabled,
            Emphasize = resource.Emphasize,
            Required = resource.Required,
            ShowInDiscoveryDocument = resource.ShowInDiscoveryDocument,
            UserClaims = resource.UserClaims?.Select(y => y.Type).ToList() ?? [],
            NonEditable = resource.NonEditable,
            Properties = resource.Properties?.ToDictionary(x => x.Key, x => x.Value) ?? [],
            Id = extendedResource.Id,
            NormalizedName = extendedResource.NormalizedName
        };
    }

    /// <summary>
    /// Only key metadata is assigned here; the record's key data is not one of the fields set on
    /// the SerializedKey.
    /// </summary>
    public static SerializedKey ToDuendeService(this D.Key key)
    {
        if (key == null)
        {
            throw new ArgumentNullException();
        }

        return new SerializedKey
        {
            Id = key.Id,
            Version = key.Version,
            Created = key.Created,
            Algorithm = key.Algorithm,
            IsX509Certificate = key.IsX509Certificate,
            DataProtected = key.DataProtected
        };
    }

    public static Entities.Services.Client ToDuendeService(this D.Client client, ExtendedClient extendedClient)
    {
        if (client == null || extendedClient == null)
        {
            throw new ArgumentNullException();
        }

        // A null ClientType in the extended record becomes the enum's default, numeric 0. The
        // AccessTokenType, RefreshTokenExpiration and RefreshTokenUsage casts turn the stored
        // integers into local enums without a range check, so an unknown number becomes an unnamed
        // enum value. The signing algorithm string is split on commas with no trimming:
        // "RS256,ES256" gives ["RS256", "ES256"], but "RS256, ES256" gives a second entry of "
        // ES256". A null or whitespace-only string gives an empty list. Stored claim rows become
        // System.Security.Claims.Claim objects, keeping only Type and Value.
        return new DuendeClient(extendedClient.ClientType.GetValueOrDefault())
        {
            Id = extendedClient.Id,
            ClientId = client.ClientId,
            ClientName = client.ClientName,
            NormalizedClientId = extendedClient.NormalizedClientId,
            NormalizedClientName = extendedClient.NormalizedClientName,
            Description = extendedClient.Description,
            Enabled = client.Enabled,
            AbsoluteRefreshTokenLifetime = client.AbsoluteRefreshTokenLifetime,
            AccessTokenLifetime = client.AccessTokenLifetime,
            AccessTokenType = (AccessTokenType)client.AccessTokenType,
            AllowAccessTokensViaBrowser = client.AllowAccessTokensViaBrowser,
            RequireDPoP = client.RequireDPoP,
            DPoPValidationMode = client.DPoPValidationMode,
            DPoPClockSkew = client.DPoPClockSkew,
            InitiateLoginUri = client.InitiateLoginUri,
            AllowedIdentityTokenSigningAlgorithms = string.IsNullOrWhiteSpace(client.AllowedIdentityTokenSigningAlgorithms) ? [] : client.AllowedIdentityTokenSigningAlgorithms.Split(",").ToList(),

            AllowOfflineAccess = client.AllowOfflineAccess,
            AllowPlainTextPkce = client.AllowPlainTextPkce,
            AllowRememberConsent = client.AllowRememberConsent,
            AlwaysIncludeUserClaimsInIdToken = client.AlwaysIncludeUserClaimsInIdToken,
            AlwaysSendClientClaims = client.AlwaysSendClientClaims,
            AuthorizationCodeLifetime = client.AuthorizationCodeLifetime,
            ClientClaimsPrefix = client.ClientClaimsPrefix,
            ClientUri = client.ClientUri,
            EnableLocalLogin = client.EnableLocalLogin,
            IdentityTokenLifetime = client.IdentityTokenLifetime,
            IncludeJwtId = client.IncludeJwtId,
            LogoUri = client.LogoUri,
            FrontChannelLogoutSessionRequired = client.FrontChannelLogoutSessionRequired,
            FrontChannelLogoutUri = client.FrontChannelLogoutUri,
            ProtocolType = client.ProtocolType,
            RefreshTokenExpiration = (TokenExpiration)client.RefreshTokenExpiration,
            RefreshTokenUsage = (TokenUsage)client.RefreshTokenUsage,
            RequireClientSecret = client.RequireClientSecret,
            RequireConsent = client.RequireConsent,
            RequirePkce = client.RequirePkce,
            SlidingRefreshTokenLifetime = client.SlidingRefreshTokenLifetime,
            UpdateAccessTokenClaimsOnRefresh = client.UpdateAccessTokenClaimsOnRefresh,
            BackChannelLogoutSessionRequired = client.BackChannelLogoutSessionRequired,
            BackChannelLogoutUri = client.BackChannelLogoutUri,
            ConsentLifetime = client.ConsentLifetime,
            PairWiseSubjectSalt = client.PairWiseSubjectSalt,
            UserSsoLifetime = client.UserSsoLifetime,
            DeviceCodeLifetime = client.DeviceCodeLifetime,
            UserCodeType = client.UserCodeType,
            NonEditable = client.NonEditable,

            CibaLifetime = client.CibaLifetime,
            PollingInterval = client.PollingInterval,
            RequirePushedAuthorization = client.RequirePushedAuthorization,
            PushedAuthorizationLifetime = client.PushedAuthorizationLifetime,

            AllowedCorsOrigins = client.AllowedCorsOrigins != null ? client.AllowedCorsOrigins.Select(x => x.Origin).ToList() : [],
            AllowedGrantTypes = client.AllowedGrantTypes != null ? client.AllowedGrantTypes.Select(x => x.GrantType).ToList() : [],
            AllowedScopes = client.AllowedScopes != null ? client.AllowedScopes.Select(x => x.Scope).ToList() : [],
            Claims = client.Claims != null ? client.Claims.Select(x => new Claim(x.Type, x.Value)).ToList() : [],
            ClientSecrets = client.ClientSecrets != null ? client.ClientSecrets.Select(x => x.ToDuendeClientServiceSecret()).ToList() : [],
            IdentityProviderRestrictions = client.IdentityProviderRestrictions != null ? client.IdentityProviderRestrictions.Select(x => x.Provider).ToList() : [],
            PostLogoutRedirectUris = client.PostLogoutRedirectUris != null ? client.PostLogoutRedirectUris.Select(x => x.PostLogoutRedirectUri).ToList() : [],
            RedirectUris = client.RedirectUris != null ? client.RedirectUris.Select(x => x.RedirectUri).ToList() : [],
            Properties = client.Properties != null ? client.Properties.ToDictionary(x => x.Key, x => x.Value) : []
        };
    }

    /// <summary>
    /// Unlike the identity resource and client overloads, a null resource or extended record
    /// returns null instead of throwing, so callers must check the result.
    /// </summary>
    public static ApiResource? ToDuendeService(this D.ApiResource resource, ExtendedApiResource? extendedResource)
    {
        if (resource == null || extendedResource == null)
        {
            return null;
        }

        // Secrets are copied field by field into new Secret objects here, not through a shared
        // helper. The signing algorithm list uses the same comma split as clients, with no
        // trimming.
        return new DuendeApiResource
        {
            Id = extendedResource.Id,
            Name = resource.Name,
            NormalizedName = extendedResource.NormalizedName,
            DisplayName = resource.DisplayName,
            Description = resource.Description,
            RequireResourceIndicator = resource.RequireResourceIndicator,
            Enabled = resource.Enabled,
            NonEditable = resource.NonEditable,

            ApiSecrets = resource.Secrets != null ? resource.Secrets.Select(x => new Secret
            {
                Id = x.Id,
                Type = x.Type,
                Value = x.Value,
                Description = x.Description,
                Expiration = x.Expiration,
                Created = x.Created
            }).ToList() : [],
            UserClaims = resource.UserClaims != null ? resource.UserClaims.Select(x => x.Type).ToList() : [],
            Properties = resource.Properties != null ? resource.Properties.ToDictionary(x => x.Key, x => x.Value) : [],
            Scopes = resource.Scopes != null ? resource.Scopes.Select(x => x.Scope).ToList() : [],
            Created = resource.Created,
            AllowedAccessTokenSigningAlgorithms = string.IsNullOrWhiteSpace(resource.AllowedAccessTokenSigningAlgorithms) ? [] : resource.AllowedAccessTokenSigningAlgorithms.Split(",").ToList()
        };
    }

    /// <summary>
    /// Builds the full scope view with claims and properties, each of which becomes empty when its
    /// rows are null, and throws on a null scope.
    /// </summary>
    public static Entities.Services.Scope ToDuendeService(this D.ApiScope apiScope)
    {
        if (apiScope == null)
        {
            throw new ArgumentNullException();
        }

        return new DuendeScope
        {
            Id = apiScope.Id,
            Name = apiScope.Name,
            DisplayName = apiScope.DisplayName,
            Description = apiScope.Description,
            Emphasize = apiScope.Emphasize,
            Required = apiScope.Required,
            ShowInDiscoveryDocument = apiScope.ShowInDiscoveryDocument,
            UserClaims = apiScope.UserClaims != null ? apiScope.UserClaims.Select(x => x.Type).ToList() : [],
            Properties = apiScope.Properties != null ? apiScope.Properties.ToDictionary(x => x.Key, x => x.Value) : []
        };
    }

    /// <summary>
    /// Gives a summary with no related resources or clients attached; see the overload below for
    /// one that carries them.
    /// </summary>
    public static LightweightScope ToDuendeScope(this D.ApiScope apiScope)
    {
        if (apiScope == null)
        {
            throw new ArgumentNullException();
        }

        return new DuendeLightweightScope
        {
            Id = apiScope.Id,
            Name = apiScope.Name,
            DisplayName = apiScope.DisplayName,
            Description = apiScope.Description,
            Enabled = apiScope.Enabled,
        };
    }

    /// <summary>
    /// The resource and client lists are assigned by reference, not copied, so later changes to the
    /// caller's list show up in the scope. Null lists are replaced with new empty lists. Callers
    /// usually build these lists with the collection overloads below.
    /// </summary>
    public static LightweightScope ToDuendeScope(this D.ApiScope apiScope, List<DuendeLightweightApiResource>? resources, List<DuendeLightweightClient>? clients)
    {
        if (apiScope == null)
        {
            throw new ArgumentNullException();
        }

        return new DuendeLightweightScope
        {
            Id = apiScope.Id,
            Name = apiScope.Name,
            DisplayName = apiScope.DisplayName,
            Description = apiScope.Description,
            Enabled = apiScope.Enabled,
            ApiResources = resources ?? [],
            Clients = clients ?? []
        };
    }

    /// <summary>
    /// Works on the service ApiResource, not the Duende record, and always sets IsApiResource to
    /// true. A null input returns null.
    /// </summary>
    public static DuendeLightweightApiResource? ToDuendeScope(this ApiResource? apiResource)
    {
        if (apiResource == null)
        {
            return null;
        }

        return new DuendeLightweightApiResource
        {
            Id = apiResource.Id,
            Name = apiResource.Name,
            DisplayName = apiResource.DisplayName,
            Description = apiResource.Description,
            IsApiResource = true,
        };
    }

    /// <summary>
    /// A null sequence gives an empty list. A null element inside the sequence still produces a
    /// null entry in the result, because the single-item overload returns null for it.
    /// </summary>
    public static List<DuendeLightweightApiResource> ToDuendeScope(this IEnumerable<ApiResource>? apiResources)
    {
        if (apiResources == null)
        {
            return [];
        }

        return apiResources.Select(x => x.ToDuendeScope()).ToList();
    }

    /// <summary>
    /// A null client returns null despite the non-nullable return type. The client's ClientName
    /// becomes DisplayName in the summary.
    /// </summary>
    public static DuendeLightweightClient ToDuendeScope(this Entities.Services.Client client)
    {
        if (client == null)
        {
            return null!;
        }

        return new DuendeLightweightClient
        {
            Id = client.Id,
            ClientId = client.ClientId,
            DisplayName = client.ClientName,
            Description = client.Description
        };
    }

    /// <summary>
    /// Same pattern as the API resource collection overload: a null sequence gives an empty list,
    /// and a null element gives a null entry.
    /// </summary>
    public static List<DuendeLightweightClient> ToDuendeScope(this IEnumerable<Entities.Services.Client>? clients)
    {
        if (clients == null)
        {
            return [];
        }

        return clients.Select(x => x.ToDuendeScope()).ToList();
    }

    /// <summary>
    /// Copies the grant one field at a time. Data is passed through unchanged as the stored
    /// payload, and a null grant throws.
    /// </summary>
    public static Entities.Services.PersistedGrant ToDuendeService(this D.PersistedGrant persistedGrant)
    {
        if (persistedGrant == null)
        {
            throw new ArgumentNullException();
        }

        return new Entities.Services.PersistedGrant
        {
            Key = persistedGrant.Key,
            Type = persistedGrant.Type,
            SubjectId = persistedGrant.SubjectId,
            SessionId = persistedGrant.SessionId,
            ClientId = persistedGrant.ClientId,
            Description = persistedGrant.Description,
            CreationTime = persistedGrant.CreationTime,
            Expiration = persistedGrant.Expiration,
            ConsumedTime = persistedGrant.ConsumedTime,
            Data = persistedGrant.Data,
        };
    }

    /// <summary>
    /// Maps an incoming DTO into the service form. There is no null check: a null dto throws
    /// NullReferenceException, and null Secrets, Scopes or Properties make the LINQ calls throw
    /// ArgumentNullException. Scopes are reduced to their names.
    /// </summary>
    public static ApiResource ToDuendeService(this ProtectedResourceDto dto)
    {
        // NormalizedName is not set here. AllowedClaims and AllowedAccessTokenSigningAlgorithms
        // are assigned as the same list instances the DTO holds. ToDictionary throws if two
        // properties share a key.
        return new DuendeApiResource
        {
            Id = dto.Id,
            Name = dto.Name,
            DisplayName = dto.DisplayName,
            Description = dto.Description,
            RequireResourceIndicator = dto.RequireResourceIndicator,
            Enabled = dto.Enabled,
            ApiSecrets = dto.Secrets.Select(x=> x.ToService()).ToList(),
            Scopes = dto.Scopes.Select(x=> x.Name).ToList(),
            UserClaims = dto.AllowedClaims,
            Properties = dto.Properties.ToDictionary(x => x.Key, x => x.Value),
            Created = dto.Created,
            NonEditable = dto.NonEditable,
            AllowedAccessTokenSigningAlgorithms = dto.AllowedAccessTokenSigningAlgorithms
        };
    }

    /// <summary>
    /// Copies only the session identity and timestamp fields. A null session throws
    /// NullReferenceException, because nothing checks for it first.
    /// </summary>
    public static ServerSideSession ToDuendeService(this D.ServerSideSession session)
    {
        return new ServerSideSession
        {
            SessionId = session.SessionId,
            SubjectId = session.SubjectId,
            DisplayName = session.DisplayName,
            Scheme = session.Scheme,
            Created = session.Created,
            Renewed = session.Renewed,
            Expires = session.Expires
        };
    }

    #endregion
}
