/*
 * Extension methods turn Duende IdentityServer Entity Framework entities, and one
 * protected-resource DTO, into the manager's own service models. Several mappers merge a Duende
 * entity with an extended record that supplies the manager's own Id and normalized names. Null
 * child collections become empty lists or dictionaries, so callers can enumerate the results
 * without null checks. The lightweight ToDuendeScope overloads build reduced scope, API resource
 * and client views, and a scope can carry lists of the resources and clients linked to it. Null
 * input is handled in three ways, depending on the method: it throws, it returns null, or it
 * returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;

using GalviZa.Manager.BusinessLogic.Entities.Services;

using GalviZa.Manager.Models;
using Client = GalviZa.Manager.BusinessLogic.Entities.Client;



namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers
{

    public static class DuendeServiceMappers
    {



        /// <summary>
        /// Merges the Duende identity resource with its extended record: Id and NormalizedName come
        /// from the extended record and every other field comes from the Duende entity. The result
        /// is a DuendeIdentityResource returned as the base IdentityResource type.
        /// </summary>
        public static IdentityResource ToDuendeService(this global::Duende.IdentityServer.EntityFramework.Entities.IdentityResource resource, ExtendedIdentityResource extendedResource)
        {


            // Both inputs are required, and a null in either one throws ArgumentNullException with
            // no parameter name. The API resource mapper below returns null in the same case
            // instead.
            if (resource == null || extendedResource == null)
            {
                throw new ArgumentNullException();
            }

            return new DuendeIdentityResource
            {
                Name = resource.Name,
                DisplayName = resource.DisplayName,
                Description = resource.Description,
                Enabled = resource.Enabled,
                Emphasize = resource.Emphasize,
                Required = resource.Required,
                ShowInDiscoveryDocument = resource.ShowInDiscoveryDocument,
                UserClaims = resource.UserClaims != null ? resource.UserClaims.Select(y => y.Type).ToList() : new List<string>(),
                NonEditable = resource.NonEditable,
                Properties = resource.Properties != null ? resource.Properties.ToDictionary(x => x.Key, x => x.Value) : new Dictionary<string, string>(),
                Id = extendedResource.Id,
                NormalizedName = extendedResource.NormalizedName
            };
        }



        /// <summary>
        /// Copies the key's identity, version, creation time, algorithm and the two flags into a
        /// SerializedKey, and throws when the key is null.
        /// </summary>
        public static SerializedKey ToDuendeService(this global::Duende.IdentityServer.EntityFramework.Entities.Key key)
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



        /// <summary>
        /// Builds a DuendeClient from the Duende client row plus the extended record, which
        /// supplies Id, the normalized id and name, Description and the client type.
        /// </summary>
        public static Client ToDuendeService(this global::Duende.IdentityServer.EntityFramework.Entities.Client client, ExtendedClient extendedClient)
        {

            if (client == null || extendedClient == null)
            {
                throw new ArgumentNullException();
            }

            // GetValueOrDefault passes the default value of the client type's underlying type to
            // the constructor when the extended record has no ClientType.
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
                DPoPValidationMode = (DuendeDPoPTokenExpirationValidationMode)client.DPoPValidationMode,
                DPoPClockSkew = client.DPoPClockSkew,
                InitiateLoginUri = client.InitiateLoginUri,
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
                CoordinateLifetimeWithUserSession = client.CoordinateLifetimeWithUserSession,
                AllowedCorsOrigins = client.AllowedCorsOrigins != null ? client.AllowedCorsOrigins.Select(x => x.Origin).ToList() : new List<string>(),
                AllowedGrantTypes = client.AllowedGrantTypes != null ? client.AllowedGrantTypes.Select(x => x.GrantType).ToList() : new List<string>(),
                AllowedScopes = client.AllowedScopes != null ? client.AllowedScopes.Select(x => x.Scope).ToList() : new List<string>(),
                Claims = client.Claims != null ? client.Claims.Select(x => new System.Security.Claims.Claim(x.Type, x.Value)).ToList() : new List<System.Security.Claims.Claim>(),
                ClientSecrets = client.ClientSecrets != null ? client.ClientSecrets.Select(x => DuendeDomainMappers.ToDuendeClientServiceSecret(x)).ToList() : new List<Secret>(),
                IdentityProviderRestrictions = client.IdentityProviderRestrictions != null ? client.IdentityProviderRestrictions.Select(x => x.Provider).ToList() : new List<string>(),
                PostLogoutRedirectUris = client.PostLogoutRedirectUris != null ? client.PostLogoutRedirectUris.Select(x => x.PostLogoutRedirectUri).ToList() : new List<string>(),
                RedirectUris = client.RedirectUris != null ? client.RedirectUris.Select(x => x.RedirectUri).ToList() : new List<string>(),
                Properties = client.Properties != null ? client.Properties.ToDictionary(x => x.Key, x => x.Value) : new Dictionary<string, string>(),
                AllowedIdentityTokenSigningAlgorithms = string.IsNullOrWhiteSpace(client.AllowedIdentityTokenSigningAlgorithms) ? new List<string>() : client.AllowedIdentityTokenSigningAlgorithms.Split(",").ToList()
            };
        }



        /// <summary>
        /// Merges the Duende API resource with its extended record, which supplies Id and
        /// NormalizedName.
        /// </summary>
        public static ApiResource? ToDuendeService(this global::Duende.IdentityServer.EntityFramework.Entities.ApiResource resource, ExtendedApiResource extendedResource)
        {

            // Unlike the other entity mappers here, a missing input returns null, so callers must
            // check the result.
            if (resource == null || extendedResource == null)
            {
                return null;
            }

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
                }).ToList() : new List<Secret>(),
                UserClaims = resource.UserClaims != null ? resource.UserClaims.Select(x => x.Type).ToList() : new List<string>(),
                Properties = resource.Properties != null ? resource.Properties.ToDictionary(x => x.Key, x => x.Value) : new Dictionary<string, string>(),
                Scopes = resource.Scopes != null ? resource.Scopes.Select(x => x.Scope).ToList() : new List<string>(),
                AllowedAccessTokenSigningAlgorithms = string.IsNullOrWhiteSpace(resource.AllowedAccessTokenSigningAlgorithms) ? new List<string>() : resource.AllowedAccessTokenSigningAlgorithms.Split(",").ToList()
            };
        }



        /// <summary>
        /// Maps a full API scope, including claims and properties. The Id comes from the Duende
        /// scope itself, because scopes have no extended record.
        /// </summary>
        public static Scope ToDuendeService(this global::Duende.IdentityServer.EntityFramework.Entities.ApiScope apiScope)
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
                UserClaims = apiScope.UserClaims != null ? apiScope.UserClaims.Select(x => x.Type).ToList() : new List<string>(),
                Properties = apiScope.Properties != null ? apiScope.Properties.ToDictionary(x => x.Key, x => x.Value) : new Dictionary<string, string>()
            };
        }



        /// <summary>
        /// Lightweight scope view with only Id, name, display name, description and the enabled
        /// flag, and no related resources or clients.
        /// </summary>
        public static LightweightScope ToDuendeScope(this global::Duende.IdentityServer.EntityFramework.Entities.ApiScope apiScope)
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
                Enabled = apiScope.Enabled
            };
        }



        /// <summary>
        /// The same lightweight view, plus the API resources and clients that belong to the scope,
        /// which the caller works out beforehand.
        /// </summary>
        public static LightweightScope ToDuendeScope(this global::Duende.IdentityServer.EntityFramework.Entities.ApiScope apiScope,
            List<DuendeLightweightApiResource> resources, List<DuendeLightweightClient> clients)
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
                ApiResources = resources ?? new List<DuendeLightweightApiResource>(),
                Clients = clients ?? new List<DuendeLightweightClient>()
            };
        }



        /// <summary>
        /// Reduces a service-level API resource to the lightweight form that is attached to scopes.
        /// A null input returns null.
        /// </summary>
        public static DuendeLightweightApiResource ToDuendeScope(this ApiResource? apiResource)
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
                IsApiResource = true
            };
        }



        /// <summary>
        /// A null sequence gives an empty list, but null elements pass through as null entries,
        /// because the single-item overload returns null; [r1, null] becomes [lr1, null].
        /// </summary>
        public static List<DuendeLightweightApiResource> ToDuendeScope(this IEnumerable<ApiResource> apiResources)
        {
            if (apiResources == null)
            {
                return new List<DuendeLightweightApiResource>();
            }

            return apiResources.Select(x => x.ToDuendeScope()).ToList();
        }

        /// <summary>
        /// Reduces a client to the lightweight form attached to scopes, and ClientName becomes
        /// DisplayName. A null client returns null.
        /// </summary>
        public static DuendeLightweightClient ToDuendeScope(this Client client)
        {
            if (client == null)
            {
                return null;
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
        /// As with API resources, a null sequence gives an empty list, and any null client inside
        /// it becomes a null entry.
        /// </summary>
        public static List<DuendeLightweightClient> ToDuendeScope(this IEnumerable<Client> clients)
        {
            if (clients == null)
            {
                return new List<DuendeLightweightClient>();
            }

            return clients.Select(x => x.ToDuendeScope()).ToList();
        }



        /// <summary>
        /// Copies all ten grant fields, including the serialized Data payload, and throws when the
        /// grant is null.
        /// </summary>
        public static PersistedGrant ToDuendeService(this global::Duende.IdentityServer.EntityFramework.Entities.PersistedGrant persistedGrant)
        {

            if (persistedGrant == null)
            {
                throw new ArgumentNullException();
            }

            return new PersistedGrant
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
                Data = persistedGrant.Data
            };
        }



        /// <summary>
        /// Maps a protected-resource DTO back to the service API resource. There is no null check,
        /// so dto and its Secrets, Scopes and Properties collections must be non-null, or the LINQ
        /// calls fail.
        /// </summary>
        public static ApiResource ToDuendeService(this ProtectedResourceDto dto)
        {
            return new DuendeApiResource
            {
                Id = dto.Id,
                Name = dto.Name,
                DisplayName = dto.DisplayName,
                Description = dto.Description,
                RequireResourceIndicator = dto.RequireResourceIndicator,
                Enabled = dto.Enabled,
                ApiSecrets = dto.Secrets.Select(x => x.ToService()).ToList(),
                Scopes = dto.Scopes.Select(x => x.Name).ToList(),
                UserClaims = dto.AllowedClaims,
                Properties = dto.Properties.ToDictionary(x => x.Key, x => x.Value),
                Created = dto.Created,
                NonEditable = dto.NonEditable,
                AllowedAccessTokenSigningAlgorithms = dto.AllowedAccessTokenSigningAlgorithms
            };
        }



        /// <summary>
        /// Copies the session's identity, scheme and lifetime timestamps. There is no null check,
        /// so a null session throws NullReferenceException.
        /// </summary>
        public static ServerSideSession ToDuendeService(this global::Duende.IdentityServer.EntityFramework.Entities.ServerSideSession session)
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



    }
}
