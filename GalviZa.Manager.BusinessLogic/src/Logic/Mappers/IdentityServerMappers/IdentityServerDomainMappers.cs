/*
 * Converts the manager's own service models for identity resources, API resources, clients, API
 * scopes and secrets into IdentityServer4 Entity Framework entities, and converts one client
 * secret back into the manager's secret model. Each method builds a new entity by copying scalar
 * fields and turning string or key/value collections into lists of child entity objects. The API
 * resource and client mappers run each of their secrets through the secret mappers lower down,
 * which strip spaces from the secret type and fill in a missing creation time. No state is shared
 * between calls, and each call creates new objects.
 */
using System;
using System.Linq;
using IdentityServer4.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerMappers
{
    /// <summary>
    /// Extension methods, so callers write model.ToIdentityServerEntity() and overload resolution
    /// picks the mapper from the model's type.
    /// </summary>
    public static class IdentityServerDomainMappers
    {

        /// <summary>
        /// There is no null check on resource, so a null argument throws NullReferenceException. A
        /// null UserClaims or Properties collection gives a null list on the entity, not an empty
        /// one. Created is stamped with the current UTC time on every call, whatever the source
        /// holds.
        /// </summary>
        public static IdentityResource ToIdentityServerEntity(this GalviZa.Manager.BusinessLogic.Entities.Services.IdentityResource resource)
        {
            return new IdentityResource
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
                Created = DateTime.UtcNow,
                NonEditable = resource.NonEditable
            };
        }

        /// <summary>
        /// A null resource returns null. Scopes, ApiSecrets, UserClaims, Properties and
        /// AllowedAccessTokenSigningAlgorithms are used without null checks, so each must be
        /// non-null or Select and string.Join throw ArgumentNullException.
        /// </summary>
        public static ApiResource ToIdentityServerEntity(this GalviZa.Manager.BusinessLogic.Entities.Services.ApiResource resource)
        {
            if (resource == null)
                return null;

            // The signing algorithms are flattened into one comma-separated string: ["RS256",
            // "ES256"] becomes "RS256,ES256", and an empty list becomes an empty string. Each
            // secret goes through ToIdentityServerApiSecret.
            return new ApiResource
            {
                Name = resource.Name,
                DisplayName = resource.DisplayName,
                Description = resource.Description,
                Enabled = resource.Enabled,
                Scopes = resource.Scopes.Select(x => new ApiResourceScope { Scope = x }).ToList(),
                Secrets = resource.ApiSecrets.Select(x => ToIdentityServerApiSecret(x)).ToList(),
                UserClaims = resource.UserClaims.Select(x => new ApiResourceClaim { Type = x }).ToList(),
                NonEditable = resource.NonEditable,
                AllowedAccessTokenSigningAlgorithms = string.Join(",", resource.AllowedAccessTokenSigningAlgorithms),
                Properties = resource.Properties.Select(x => new ApiResourceProperty { Key = x.Key, Value = x.Value }).ToList()
            };
        }
   
        /// <summary>
        /// A null client returns null. Every collection is read with ?., so a null source
        /// collection leaves the matching entity list null.
        /// </summary>
        public static Client ToIdentityServerEntity(this GalviZa.Manager.BusinessLogic.Entities.Services.Client client)
        {
            if (client == null)
                return null;

            // AccessTokenType, RefreshTokenExpiration and RefreshTokenUsage are cast to int
            // because the entity stores them as numbers. Unlike the identity resource mapper,
            // Created is not set here, while Updated and LastAccessed are copied from the source.
            // The identity token signing algorithms are joined with commas, or left null when the
            // source list is null. Secrets go through ToIdentityServerClientSecret.
            return new Client()
            {
                ClientId = client.ClientId,
                ClientName = client.ClientName,
                Enabled = client.Enabled,
                AllowedGrantTypes = client.AllowedGrantTypes?.Select(x => new ClientGrantType { GrantType = x }).ToList(),
                AbsoluteRefreshTokenLifetime = client.AbsoluteRefreshTokenLifetime,
                AccessTokenLifetime = client.AccessTokenLifetime,
                AccessTokenType = (int)client.AccessTokenType,
                AllowAccessTokensViaBrowser = client.AllowAccessTokensViaBrowser,
                AllowOfflineAccess = client.AllowOfflineAccess,
                AllowPlainTextPkce = client.AllowPlainTextPkce,
                EnableLocalLogin = client.EnableLocalLogin,
                IdentityTokenLifetime = client.IdentityTokenLifetime,
                AllowedScopes = client.AllowedScopes?.Select(x => new ClientScope { Scope = x }).ToList(),
                ClientSecrets = client.ClientSecrets?.Select(x => ToIdentityServerClientSecret(x)).ToList(),
                AlwaysSendClientClaims = client.AlwaysSendClientClaims,
                AllowRememberConsent = client.AllowRememberConsent,
                AllowedCorsOrigins = client.AllowedCorsOrigins?.Select(x => new ClientCorsOrigin { Origin = x }).ToList(), 
                AlwaysIncludeUserClaimsInIdToken = client.AlwaysIncludeUserClaimsInIdToken,
                AuthorizationCodeLifetime = client.AuthorizationCodeLifetime,
                Claims = client.Claims?.Select(x => new ClientClaim { Type = x.Type, Value = x.Value }).ToList(),
                ClientClaimsPrefix = client.ClientClaimsPrefix,
                ClientUri = client.ClientUri,
                FrontChannelLogoutSessionRequired = client.FrontChannelLogoutSessionRequired,
                FrontChannelLogoutUri = client.FrontChannelLogoutUri,
                IdentityProviderRestrictions = client.IdentityProviderRestrictions?.Select(x => new ClientIdPRestriction { Provider = x }).ToList(),
                IncludeJwtId = client.IncludeJwtId,
                LogoUri = client.LogoUri,
                PostLogoutRedirectUris = client.PostLogoutRedirectUris?.Select(x => new ClientPostLogoutRedirectUri { PostLogoutRedirectUri = x }).ToList(),
                ProtocolType = client.ProtocolType,
                RedirectUris = client.RedirectUris?.Select(x => new ClientRedirectUri { RedirectUri = x }).ToList(),
                RefreshTokenExpiration = (int)client.RefreshTokenExpiration,
                RefreshTokenUsage = (int)client.RefreshTokenUsage,
                RequireClientSecret = client.RequireClientSecret,
                RequireConsent = client.RequireConsent,
                RequirePkce = client.RequirePkce,
                SlidingRefreshTokenLifetime = client.SlidingRefreshTokenLifetime,
                UpdateAccessTokenClaimsOnRefresh = client.UpdateAccessTokenClaimsOnRefresh,
                BackChannelLogoutUri = client.BackChannelLogoutUri,
                Description = client.Description,
                ConsentLifetime = client.ConsentLifetime,
                PairWiseSubjectSalt = client.PairWiseSubjectSalt,
                BackChannelLogoutSessionRequired = client.BackChannelLogoutSessionRequired,
                Properties = client.Properties?.Select(x => new ClientProperty { Key = x.Key, Value = x.Value })?.ToList(),
                UserSsoLifetime = client.UserSsoLifetime,
                Updated = client.Updated,
                LastAccessed = client.LastAccessed,
                DeviceCodeLifetime = client.DeviceCodeLifetime,
                UserCodeType = client.UserCodeType,
                NonEditable = client.NonEditable,
                AllowedIdentityTokenSigningAlgorithms = client.AllowedIdentityTokenSigningAlgorithms != null ? string.Join(",", client.AllowedIdentityTokenSigningAlgorithms) : null,
            };
        }

        /// <summary>
        /// There is no null check on scope. The trailing ?? null does not change the result, so a
        /// null UserClaims or Properties still yields null.
        /// </summary>
        public static ApiScope ToIdentityServerEntity(this GalviZa.Manager.BusinessLogic.Entities.Services.Scope scope)
        {
            return new ApiScope
            {
                Description = scope.Description,
                DisplayName = scope.DisplayName,
                Emphasize = scope.Emphasize,
                Name = scope.Name,
                Required = scope.Required,
                ShowInDiscoveryDocument = scope.ShowInDiscoveryDocument,
                UserClaims = scope.UserClaims?.Select(x => new ApiScopeClaim { Type = x }).ToList() ?? null,
                Properties = scope.Properties?.Select(x => new ApiScopeProperty { Key = x.Key, Value = x.Value})?.ToList() ?? null
            };
        }

        /// <summary>
        /// Runs the other way, from a stored ClientSecret to the service Secret. It copies Id and
        /// the stored Created value unchanged and has no null check on the argument.
        /// </summary>
        public static Entities.Services.Secret ToIdentityServerClientServiceSecret(this ClientSecret clientSecret)
        {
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
        /// Both secret mappers share this shape. This one reads Type without ?., so a secret with a
        /// null Type throws NullReferenceException, while the client version below passes null
        /// through.
        /// </summary>
        public static ApiResourceSecret ToIdentityServerApiSecret(this Entities.Services.Secret secret)
        {
            // Only space characters are removed, so "Shared Secret" becomes "SharedSecret"; tabs
            // and other whitespace stay.
            var templSecretType = secret.Type.Replace(" ", ""); // must remove white spaces from security scheme arising from listbox in UI

            // A secret that already has a Created time keeps it, and one without gets the current
            // UTC time, so it is stamped when first mapped.
            return new ApiResourceSecret
            {
                Id = secret.Id,
                Type = templSecretType,
                Value = secret.Value,
                Description = secret.Description,
                Expiration = secret.Expiration,
                Created = secret.Created ?? DateTime.UtcNow
            };
        }

        /// <summary>
        /// Used by the client mapper for each element of ClientSecrets. It differs from
        /// ToIdentityServerApiSecret only in returning a ClientSecret and tolerating a null Type.
        /// </summary>
        public static ClientSecret ToIdentityServerClientSecret(this Entities.Services.Secret secret)
        {
            // A null Type stays null here instead of throwing.
            var templSecretType = secret.Type?.Replace(" ", ""); // must remove white spaces from security scheme arising from listbox in UI

            // Created falls back to the current UTC time exactly as in the API secret mapper.
            return new ClientSecret
            {
                Id = secret.Id,
                Type = templSecretType,
                Value = secret.Value,
                Description = secret.Description,
                Expiration = secret.Expiration,
                Created = secret.Created ?? DateTime.UtcNow
            };
        }


    }

}
