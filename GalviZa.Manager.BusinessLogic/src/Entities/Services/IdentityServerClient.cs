/*
 * Sets a client entity's properties to the values a default IdentityServer4 Client carries, so
 * both constructors yield a client that starts from the library's defaults. Values whose types
 * differ are converted on the way: secrets and claims are projected into the app's own types, the
 * token and refresh enums go through ToInternalEnum, and list-valued settings are copied with
 * ToList. InitializeDefaults runs after the base constructor in both paths.
 */
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerMappers;
using Secret = IdentityServer4.Models.Secret;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public sealed class IdentityServerClient : Client
    {
        /// <summary>
        /// The base constructor runs first with the client type, and InitializeDefaults then
        /// assigns every property it lists, so any of those the base set are replaced by the
        /// library defaults.
        /// </summary>
        public IdentityServerClient(GenericClientType clientType) : base(clientType)
        {
            InitializeDefaults();
        }

        public IdentityServerClient()
        {
            InitializeDefaults();
        }

        protected override void InitializeDefaults()
        {
            var defaultApplication = new IdentityServer4.Models.Client();

            Enabled = defaultApplication.Enabled;
            ClientId = defaultApplication.ClientId;
            ProtocolType = defaultApplication.ProtocolType;
            // Each library secret becomes a new app Secret carrying type, value, description and
            // expiration; the result is an empty list when the default client has no secrets.
            ClientSecrets = defaultApplication.ClientSecrets
                .Select(x => new Entities.Services.Secret
                {
                    Type = x.Type,
                    Value = x.Value,
                    Description = x.Description,
                    Expiration = x.Expiration,
                })
                .ToList();
            RequireClientSecret = defaultApplication.RequireClientSecret;
            ClientName = defaultApplication.ClientName;
            LogoUri = defaultApplication.LogoUri;
            RequireConsent = defaultApplication.RequireConsent;
            AllowRememberConsent = defaultApplication.AllowRememberConsent;
            // ToList gives this entity its own list, so adding grant types, URIs, scopes or
            // origins to it leaves the throwaway default object's collections as they were.
            AllowedGrantTypes = defaultApplication.AllowedGrantTypes.ToList();
            RequirePkce = defaultApplication.RequirePkce;
            AllowPlainTextPkce = defaultApplication.AllowPlainTextPkce;
            AllowAccessTokensViaBrowser = defaultApplication.AllowAccessTokensViaBrowser;
            RedirectUris = defaultApplication.RedirectUris.ToList();
            PostLogoutRedirectUris = defaultApplication.PostLogoutRedirectUris.ToList();
            FrontChannelLogoutUri = defaultApplication.FrontChannelLogoutUri;
            FrontChannelLogoutSessionRequired = defaultApplication.FrontChannelLogoutSessionRequired;
            AllowOfflineAccess = defaultApplication.AllowOfflineAccess;
            AllowedScopes = defaultApplication.AllowedScopes.ToList();
            AlwaysIncludeUserClaimsInIdToken = defaultApplication.AlwaysIncludeUserClaimsInIdToken;
            IdentityTokenLifetime = defaultApplication.IdentityTokenLifetime;
            AccessTokenLifetime = defaultApplication.AccessTokenLifetime;
            AuthorizationCodeLifetime = defaultApplication.AuthorizationCodeLifetime;
            AbsoluteRefreshTokenLifetime = defaultApplication.AbsoluteRefreshTokenLifetime;
            SlidingRefreshTokenLifetime = defaultApplication.SlidingRefreshTokenLifetime;
            // These three settings are translated by ToInternalEnum, so the entity holds the app's
            // enum values here, not IdentityServer4 ones.
            RefreshTokenUsage = defaultApplication.RefreshTokenUsage.ToInternalEnum();
            UpdateAccessTokenClaimsOnRefresh = defaultApplication.UpdateAccessTokenClaimsOnRefresh;
            RefreshTokenExpiration = defaultApplication.RefreshTokenExpiration.ToInternalEnum();
            AccessTokenType = defaultApplication.AccessTokenType.ToInternalEnum();
            EnableLocalLogin = defaultApplication.EnableLocalLogin;
            IdentityProviderRestrictions = defaultApplication.IdentityProviderRestrictions.ToList();
            IncludeJwtId = defaultApplication.IncludeJwtId;
            // Only the type and value are carried into each System.Security.Claims.Claim; other
            // fields of the library claim are not kept.
            Claims = defaultApplication.Claims
                .Select(x => new Claim(x.Type, x.Value))
                .ToList();
            AlwaysSendClientClaims = defaultApplication.AlwaysSendClientClaims;
            AllowedCorsOrigins = defaultApplication.AllowedCorsOrigins.ToList();
            BackChannelLogoutUri = defaultApplication.BackChannelLogoutUri;
            BackChannelLogoutSessionRequired = defaultApplication.BackChannelLogoutSessionRequired;
            ConsentLifetime = defaultApplication.ConsentLifetime;
            PairWiseSubjectSalt = defaultApplication.PairWiseSubjectSalt;
            Properties = defaultApplication.Properties;
            DeviceCodeLifetime = defaultApplication.DeviceCodeLifetime;
            AllowedIdentityTokenSigningAlgorithms = defaultApplication.AllowedIdentityTokenSigningAlgorithms;
        }
    }
}
