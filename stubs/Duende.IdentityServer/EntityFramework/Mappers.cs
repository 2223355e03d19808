// Stand-in for the identity server's entity/model mappers (Duende IdentityServer, and IdentityServer4 4.x where built with IS4).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
#if IS4
using Entities = IdentityServer4.EntityFramework.Entities;
using Models = IdentityServer4.Models;
#else
using Entities = Duende.IdentityServer.EntityFramework.Entities;
using Models = Duende.IdentityServer.Models;
#endif

#if IS4
namespace IdentityServer4.EntityFramework.Mappers
#else
namespace Duende.IdentityServer.EntityFramework.Mappers
#endif
{
    /// <summary>Turns a stored client into the client model and back.</summary>
    public static class ClientMappers
    {
        public static Models.Client ToModel(this Entities.Client entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new Models.Client
            {
                Enabled = entity.Enabled,
                ClientId = entity.ClientId,
                ProtocolType = entity.ProtocolType,
                ClientSecrets = (entity.ClientSecrets ?? new()).Select(x => new Models.Secret { Value = x.Value, Type = x.Type, Description = x.Description, Expiration = x.Expiration }).ToList(),
                RequireClientSecret = entity.RequireClientSecret,
                ClientName = entity.ClientName,
                Description = entity.Description,
                ClientUri = entity.ClientUri,
                LogoUri = entity.LogoUri,
                RequireConsent = entity.RequireConsent,
                AllowRememberConsent = entity.AllowRememberConsent,
                AllowedGrantTypes = (entity.AllowedGrantTypes ?? new()).Select(x => x.GrantType).ToList(),
                RequirePkce = entity.RequirePkce,
                AllowPlainTextPkce = entity.AllowPlainTextPkce,
                AllowAccessTokensViaBrowser = entity.AllowAccessTokensViaBrowser,
                RedirectUris = (entity.RedirectUris ?? new()).Select(x => x.RedirectUri).ToList(),
                PostLogoutRedirectUris = (entity.PostLogoutRedirectUris ?? new()).Select(x => x.PostLogoutRedirectUri).ToList(),
                FrontChannelLogoutUri = entity.FrontChannelLogoutUri,
                FrontChannelLogoutSessionRequired = entity.FrontChannelLogoutSessionRequired,
                BackChannelLogoutUri = entity.BackChannelLogoutUri,
                BackChannelLogoutSessionRequired = entity.BackChannelLogoutSessionRequired,
                AllowOfflineAccess = entity.AllowOfflineAccess,
                AllowedScopes = (entity.AllowedScopes ?? new()).Select(x => x.Scope).ToList(),
                AlwaysIncludeUserClaimsInIdToken = entity.AlwaysIncludeUserClaimsInIdToken,
                IdentityTokenLifetime = entity.IdentityTokenLifetime,
                AllowedIdentityTokenSigningAlgorithms = SplitList(entity.AllowedIdentityTokenSigningAlgorithms),
                AccessTokenLifetime = entity.AccessTokenLifetime,
                AuthorizationCodeLifetime = entity.AuthorizationCodeLifetime,
                AbsoluteRefreshTokenLifetime = entity.AbsoluteRefreshTokenLifetime,
                SlidingRefreshTokenLifetime = entity.SlidingRefreshTokenLifetime,
                ConsentLifetime = entity.ConsentLifetime,
                RefreshTokenUsage = (Models.TokenUsage)entity.RefreshTokenUsage,
                UpdateAccessTokenClaimsOnRefresh = entity.UpdateAccessTokenClaimsOnRefresh,
                RefreshTokenExpiration = (Models.TokenExpiration)entity.RefreshTokenExpiration,
                AccessTokenType = (Models.AccessTokenType)entity.AccessTokenType,
                EnableLocalLogin = entity.EnableLocalLogin,
                IdentityProviderRestrictions = (entity.IdentityProviderRestrictions ?? new()).Select(x => x.Provider).ToList(),
                IncludeJwtId = entity.IncludeJwtId,
                Claims = (entity.Claims ?? new()).Select(x => new Models.ClientClaim(x.Type, x.Value)).ToList(),
                AlwaysSendClientClaims = entity.AlwaysSendClientClaims,
                ClientClaimsPrefix = entity.ClientClaimsPrefix,
                PairWiseSubjectSalt = entity.PairWiseSubjectSalt,
                UserSsoLifetime = entity.UserSsoLifetime,
                UserCodeType = entity.UserCodeType,
                DeviceCodeLifetime = entity.DeviceCodeLifetime,
                AllowedCorsOrigins = (entity.AllowedCorsOrigins ?? new()).Select(x => x.Origin).ToList(),
                Properties = (entity.Properties ?? new()).ToDictionary(x => x.Key, x => x.Value),
#if !IS4
                CibaLifetime = entity.CibaLifetime,
                PollingInterval = entity.PollingInterval,
                InitiateLoginUri = entity.InitiateLoginUri,
                RequireDPoP = entity.RequireDPoP,
                DPoPValidationMode = entity.DPoPValidationMode,
                DPoPClockSkew = entity.DPoPClockSkew,
                RequirePushedAuthorization = entity.RequirePushedAuthorization,
                PushedAuthorizationLifetime = entity.PushedAuthorizationLifetime,
#endif
            };
        }

        public static Entities.Client ToEntity(this Models.Client model)
        {
            if (model == null)
            {
                return null;
            }

            return new Entities.Client
            {
                Enabled = model.Enabled,
                ClientId = model.ClientId,
                ProtocolType = model.ProtocolType,
                ClientSecrets = model.ClientSecrets.Select(x => new Entities.ClientSecret { Value = x.Value, Type = x.Type, Description = x.Description, Expiration = x.Expiration }).ToList(),
                RequireClientSecret = model.RequireClientSecret,
                ClientName = model.ClientName,
                Description = model.Description,
                ClientUri = model.ClientUri,
                LogoUri = model.LogoUri,
                RequireConsent = model.RequireConsent,
                AllowRememberConsent = model.AllowRememberConsent,
                AllowedGrantTypes = model.AllowedGrantTypes.Select(x => new Entities.ClientGrantType { GrantType = x }).ToList(),
                RequirePkce = model.RequirePkce,
                AllowPlainTextPkce = model.AllowPlainTextPkce,
                AllowAccessTokensViaBrowser = model.AllowAccessTokensViaBrowser,
                RedirectUris = model.RedirectUris.Select(x => new Entities.ClientRedirectUri { RedirectUri = x }).ToList(),
                PostLogoutRedirectUris = model.PostLogoutRedirectUris.Select(x => new Entities.ClientPostLogoutRedirectUri { PostLogoutRedirectUri = x }).ToList(),
                FrontChannelLogoutUri = model.FrontChannelLogoutUri,
                FrontChannelLogoutSessionRequired = model.FrontChannelLogoutSessionRequired,
                BackChannelLogoutUri = model.BackChannelLogoutUri,
                BackChannelLogoutSessionRequired = model.BackChannelLogoutSessionRequired,
                AllowOfflineAccess = model.AllowOfflineAccess,
                AllowedScopes = model.AllowedScopes.Select(x => new Entities.ClientScope { Scope = x }).ToList(),
                AlwaysIncludeUserClaimsInIdToken = model.AlwaysIncludeUserClaimsInIdToken,
                IdentityTokenLifetime = model.IdentityTokenLifetime,
                AllowedIdentityTokenSigningAlgorithms = JoinList(model.AllowedIdentityTokenSigningAlgorithms),
                AccessTokenLifetime = model.AccessTokenLifetime,
                AuthorizationCodeLifetime = model.AuthorizationCodeLifetime,
                AbsoluteRefreshTokenLifetime = model.AbsoluteRefreshTokenLifetime,
                SlidingRefreshTokenLifetime = model.SlidingRefreshTokenLifetime,
                ConsentLifetime = model.ConsentLifetime,
                RefreshTokenUsage = (int)model.RefreshTokenUsage,
                UpdateAccessTokenClaimsOnRefresh = model.UpdateAccessTokenClaimsOnRefresh,
                RefreshTokenExpiration = (int)model.RefreshTokenExpiration,
                AccessTokenType = (int)model.AccessTokenType,
                EnableLocalLogin = model.EnableLocalLogin,
                IdentityProviderRestrictions = model.IdentityProviderRestrictions.Select(x => new Entities.ClientIdPRestriction { Provider = x }).ToList(),
                IncludeJwtId = model.IncludeJwtId,
                Claims = model.Claims.Select(x => new Entities.ClientClaim { Type = x.Type, Value = x.Value }).ToList(),
                AlwaysSendClientClaims = model.AlwaysSendClientClaims,
                ClientClaimsPrefix = model.ClientClaimsPrefix,
                PairWiseSubjectSalt = model.PairWiseSubjectSalt,
                UserSsoLifetime = model.UserSsoLifetime,
                UserCodeType = model.UserCodeType,
                DeviceCodeLifetime = model.DeviceCodeLifetime,
                AllowedCorsOrigins = model.AllowedCorsOrigins.Select(x => new Entities.ClientCorsOrigin { Origin = x }).ToList(),
                Properties = model.Properties.Select(x => new Entities.ClientProperty { Key = x.Key, Value = x.Value }).ToList(),
#if !IS4
                CibaLifetime = model.CibaLifetime,
                PollingInterval = model.PollingInterval,
                InitiateLoginUri = model.InitiateLoginUri,
                RequireDPoP = model.RequireDPoP,
                DPoPValidationMode = model.DPoPValidationMode,
                DPoPClockSkew = model.DPoPClockSkew,
                RequirePushedAuthorization = model.RequirePushedAuthorization,
                PushedAuthorizationLifetime = model.PushedAuthorizationLifetime,
#endif
            };
        }

        /// <summary>Lists such as signing algorithms are stored as one comma separated column.</summary>
        internal static ICollection<string> SplitList(string value) =>
            string.IsNullOrWhiteSpace(value) ? new List<string>() : value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        internal static string JoinList(ICollection<string> values) =>
            values == null || values.Count == 0 ? null : string.Join(",", values);
    }

    /// <summary>Turns a stored identity resource into the model and back.</summary>
    public static class IdentityResourceMappers
    {
        public static Models.IdentityResource ToModel(this Entities.IdentityResource entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new Models.IdentityResource
            {
                Enabled = entity.Enabled,
                Name = entity.Name,
                DisplayName = entity.DisplayName,
                Description = entity.Description,
                Required = entity.Required,
                Emphasize = entity.Emphasize,
                ShowInDiscoveryDocument = entity.ShowInDiscoveryDocument,
                UserClaims = (entity.UserClaims ?? new()).Select(x => x.Type).ToList(),
                Properties = (entity.Properties ?? new()).ToDictionary(x => x.Key, x => x.Value),
            };
        }

        public static Entities.IdentityResource ToEntity(this Models.IdentityResource model)
        {
            if (model == null)
            {
                return null;
            }

            return new Entities.IdentityResource
            {
                Enabled = model.Enabled,
                Name = model.Name,
                DisplayName = model.DisplayName,
                Description = model.Description,
                Required = model.Required,
                Emphasize = model.Emphasize,
                ShowInDiscoveryDocument = model.ShowInDiscoveryDocument,
                UserClaims = model.UserClaims.Select(x => new Entities.IdentityResourceClaim { Type = x }).ToList(),
                Properties = model.Properties.Select(x => new Entities.IdentityResourceProperty { Key = x.Key, Value = x.Value }).ToList(),
            };
        }
    }

    /// <summary>Turns a stored persisted grant into the model and back.</summary>
    public static class PersistedGrantMappers
    {
        public static Models.PersistedGrant ToModel(this Entities.PersistedGrant entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new Models.PersistedGrant
            {
                Key = entity.Key,
                Type = entity.Type,
                SubjectId = entity.SubjectId,
                SessionId = entity.SessionId,
                ClientId = entity.ClientId,
                Description = entity.Description,
                CreationTime = entity.CreationTime,
                Expiration = entity.Expiration,
                ConsumedTime = entity.ConsumedTime,
                Data = entity.Data,
            };
        }

        public static Entities.PersistedGrant ToEntity(this Models.PersistedGrant model)
        {
            if (model == null)
            {
                return null;
            }

            return new Entities.PersistedGrant
            {
                Key = model.Key,
                Type = model.Type,
                SubjectId = model.SubjectId,
                SessionId = model.SessionId,
                ClientId = model.ClientId,
                Description = model.Description,
                CreationTime = model.CreationTime,
                Expiration = model.Expiration,
                ConsumedTime = model.ConsumedTime,
                Data = model.Data,
            };
        }
    }
#if !IS4

    /// <summary>Turns a stored identity provider into the model and back; its settings are one JSON column.</summary>
    public static class IdentityProviderMappers
    {
        public static Models.IdentityProvider ToModel(this Entities.IdentityProvider entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new Models.IdentityProvider(entity.Type)
            {
                Scheme = entity.Scheme,
                DisplayName = entity.DisplayName,
                Enabled = entity.Enabled,
                Properties = string.IsNullOrWhiteSpace(entity.Properties)
                    ? new Dictionary<string, string>()
                    : JsonSerializer.Deserialize<Dictionary<string, string>>(entity.Properties),
            };
        }

        public static Entities.IdentityProvider ToEntity(this Models.IdentityProvider model)
        {
            if (model == null)
            {
                return null;
            }

            return new Entities.IdentityProvider
            {
                Scheme = model.Scheme,
                DisplayName = model.DisplayName,
                Enabled = model.Enabled,
                Type = model.Type,
                Properties = JsonSerializer.Serialize(model.Properties),
            };
        }
    }
#endif
}
