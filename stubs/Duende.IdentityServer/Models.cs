// Stand-in for the identity server's configuration models and constants (Duende IdentityServer, and IdentityServer4 4.x where built with IS4).
using System;
using System.Collections.Generic;
using System.Linq;

#if IS4
namespace IdentityServer4
#else
namespace Duende.IdentityServer
#endif
{
    public static partial class IdentityServerConstants
    {
        public static class ProtocolTypes
        {
            public const string OpenIdConnect = "oidc";
            public const string WsFederation = "wsfed";
            public const string Saml2p = "saml2p";
        }

        public static class SecretTypes
        {
            public const string SharedSecret = "SharedSecret";
        }

        public static class StandardScopes
        {
            public const string OpenId = "openid";
            public const string Profile = "profile";
            public const string Email = "email";
        }
    }
}

#if IS4
namespace IdentityServer4.Models
#else
namespace Duende.IdentityServer.Models
#endif
{
    public enum AccessTokenType { Jwt = 0, Reference = 1 }

    public enum TokenUsage { ReUse = 0, OneTimeOnly = 1 }

    public enum TokenExpiration { Sliding = 0, Absolute = 1 }

#if !IS4
    [Flags]
    public enum DPoPTokenExpirationValidationMode { Iat = 1 << 0, Nonce = 1 << 1, IatAndNonce = Iat | Nonce }
#endif

    public static class GrantType
    {
        public const string Implicit = "implicit";
        public const string Hybrid = "hybrid";
        public const string AuthorizationCode = "authorization_code";
        public const string ClientCredentials = "client_credentials";
        public const string DeviceFlow = "urn:ietf:params:oauth:grant-type:device_code";
#if !IS4
        public const string Ciba = "urn:openid:params:grant-type:ciba";
#endif
    }

    /// <summary>The allowed grant type sets that a client can be given.</summary>
    public static class GrantTypes
    {
        public static ICollection<string> Implicit => new[] { GrantType.Implicit };
        public static ICollection<string> Code => new[] { GrantType.AuthorizationCode };
        public static ICollection<string> Hybrid => new[] { GrantType.Hybrid };
        public static ICollection<string> ClientCredentials => new[] { GrantType.ClientCredentials };
        public static ICollection<string> DeviceFlow => new[] { GrantType.DeviceFlow };
#if !IS4
        public static ICollection<string> CIBA => new[] { GrantType.Ciba };
#endif
    }

    public class Secret
    {
        public string Description { get; set; }
        public string Value { get; set; }
        public DateTime? Expiration { get; set; }
        public string Type { get; set; } = IdentityServerConstants.SecretTypes.SharedSecret;
    }

    public class ClientClaim
    {
        public ClientClaim()
        {
        }

        public ClientClaim(string type, string value)
        {
            Type = type;
            Value = value;
        }

        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class Client
    {
        public bool Enabled { get; set; } = true;
        public string ClientId { get; set; }
        public string ProtocolType { get; set; } = IdentityServerConstants.ProtocolTypes.OpenIdConnect;
        public ICollection<Secret> ClientSecrets { get; set; } = new HashSet<Secret>();
        public bool RequireClientSecret { get; set; } = true;
        public string ClientName { get; set; }
        public string Description { get; set; }
        public string ClientUri { get; set; }
        public string LogoUri { get; set; }
        public bool RequireConsent { get; set; }
        public bool AllowRememberConsent { get; set; } = true;
        public ICollection<string> AllowedGrantTypes { get; set; } = new HashSet<string>();
        public bool RequirePkce { get; set; } = true;
        public bool AllowPlainTextPkce { get; set; }
        public bool AllowAccessTokensViaBrowser { get; set; }
        public ICollection<string> RedirectUris { get; set; } = new HashSet<string>();
        public ICollection<string> PostLogoutRedirectUris { get; set; } = new HashSet<string>();
        public string FrontChannelLogoutUri { get; set; }
        public bool FrontChannelLogoutSessionRequired { get; set; } = true;
        public string BackChannelLogoutUri { get; set; }
        public bool BackChannelLogoutSessionRequired { get; set; } = true;
        public bool AllowOfflineAccess { get; set; }
        public ICollection<string> AllowedScopes { get; set; } = new HashSet<string>();
        public bool AlwaysIncludeUserClaimsInIdToken { get; set; }
        public int IdentityTokenLifetime { get; set; } = 300;
        public ICollection<string> AllowedIdentityTokenSigningAlgorithms { get; set; } = new HashSet<string>();
        public int AccessTokenLifetime { get; set; } = 3600;
        public int AuthorizationCodeLifetime { get; set; } = 300;
        public int AbsoluteRefreshTokenLifetime { get; set; } = 2592000;
        public int SlidingRefreshTokenLifetime { get; set; } = 1296000;
        public int? ConsentLifetime { get; set; }
        public TokenUsage RefreshTokenUsage { get; set; } = TokenUsage.OneTimeOnly;
        public bool UpdateAccessTokenClaimsOnRefresh { get; set; }
        public TokenExpiration RefreshTokenExpiration { get; set; } = TokenExpiration.Absolute;
        public AccessTokenType AccessTokenType { get; set; } = AccessTokenType.Jwt;
        public bool EnableLocalLogin { get; set; } = true;
        public ICollection<string> IdentityProviderRestrictions { get; set; } = new HashSet<string>();
        public bool IncludeJwtId { get; set; }
        public ICollection<ClientClaim> Claims { get; set; } = new HashSet<ClientClaim>();
        public bool AlwaysSendClientClaims { get; set; }
        public string ClientClaimsPrefix { get; set; } = "client_";
        public string PairWiseSubjectSalt { get; set; }
        public int? UserSsoLifetime { get; set; }
        public string UserCodeType { get; set; }
        public int DeviceCodeLifetime { get; set; } = 300;
        public ICollection<string> AllowedCorsOrigins { get; set; } = new HashSet<string>();
        public IDictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
#if !IS4
        public int? CibaLifetime { get; set; }
        public int? PollingInterval { get; set; }
        public string InitiateLoginUri { get; set; }
        public bool RequireDPoP { get; set; }
        public DPoPTokenExpirationValidationMode DPoPValidationMode { get; set; } = DPoPTokenExpirationValidationMode.Iat;
        public TimeSpan DPoPClockSkew { get; set; } = TimeSpan.FromMinutes(5);
        public bool RequirePushedAuthorization { get; set; }
        public int? PushedAuthorizationLifetime { get; set; }
#endif
    }

    public class IdentityResource
    {
        public bool Enabled { get; set; } = true;
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool ShowInDiscoveryDocument { get; set; } = true;
        public ICollection<string> UserClaims { get; set; } = new HashSet<string>();
        public IDictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        public IdentityResource()
        {
        }

        public IdentityResource(string name, string displayName, IEnumerable<string> userClaims)
        {
            Name = name;
            DisplayName = displayName;
            foreach (var type in userClaims)
            {
                UserClaims.Add(type);
            }
        }

        public bool Required { get; set; }
        public bool Emphasize { get; set; }
    }

    /// <summary>The standard identity resources.</summary>
    public static class IdentityResources
    {
        public class OpenId : IdentityResource
        {
            public OpenId() : base(IdentityServerConstants.StandardScopes.OpenId, "Your user identifier", new[] { "sub" })
            {
                Required = true;
            }
        }

        public class Profile : IdentityResource
        {
            public Profile() : base(IdentityServerConstants.StandardScopes.Profile, "User profile",
                new[] { "name", "family_name", "given_name", "middle_name", "nickname", "preferred_username", "profile", "picture", "website", "gender", "birthdate", "zoneinfo", "locale", "updated_at" })
            {
                Emphasize = true;
            }
        }
    }

    public class ApiResource
    {
        public bool Enabled { get; set; } = true;
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool ShowInDiscoveryDocument { get; set; } = true;
        public ICollection<string> UserClaims { get; set; } = new HashSet<string>();
        public IDictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

#if !IS4
        public bool RequireResourceIndicator { get; set; }
#endif
        public ICollection<Secret> ApiSecrets { get; set; } = new HashSet<Secret>();
        public ICollection<string> Scopes { get; set; } = new HashSet<string>();
        public ICollection<string> AllowedAccessTokenSigningAlgorithms { get; set; } = new HashSet<string>();
    }

    public class ApiScope
    {
        public bool Enabled { get; set; } = true;
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool ShowInDiscoveryDocument { get; set; } = true;
        public ICollection<string> UserClaims { get; set; } = new HashSet<string>();
        public IDictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        public bool Required { get; set; }
        public bool Emphasize { get; set; }
    }

    public class PersistedGrant
    {
        public string Key { get; set; }
        public string Type { get; set; }
        public string SubjectId { get; set; }
        public string SessionId { get; set; }
        public string ClientId { get; set; }
        public string Description { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime? Expiration { get; set; }
        public DateTime? ConsumedTime { get; set; }
        public string Data { get; set; }
    }
}

#if !IS4
namespace Duende.IdentityServer.Models
{
    /// <summary>A sign-in provider stored in the configuration; its settings live in Properties.</summary>
    public class IdentityProvider
    {
        public IdentityProvider(string type)
        {
            Type = type;
        }

        public IdentityProvider(string type, IdentityProvider other) : this(type)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            if (other.Type != type)
            {
                throw new ArgumentException($"Type '{type}' does not match type of other '{other.Type}'");
            }

            Scheme = other.Scheme;
            DisplayName = other.DisplayName;
            Enabled = other.Enabled;
            Properties = new Dictionary<string, string>(other.Properties);
        }

        public string Scheme { get; set; }
        public string DisplayName { get; set; }
        public bool Enabled { get; set; } = true;
        public string Type { get; set; }
        public IDictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        /// <summary>A property's value, or null when it is not set; setting null removes it.</summary>
        protected internal string this[string name]
        {
            get
            {
                Properties.TryGetValue(name, out var value);
                return value;
            }
            set
            {
                if (value == null)
                {
                    Properties.Remove(name);
                }
                else
                {
                    Properties[name] = value;
                }
            }
        }
    }

    /// <summary>An OpenID Connect provider: its settings kept in the provider's properties.</summary>
    public class OidcProvider : IdentityProvider
    {
        public OidcProvider() : base("oidc")
        {
        }

        public OidcProvider(IdentityProvider other) : base("oidc", other)
        {
        }

        public string Authority { get => this["Authority"]; set => this["Authority"] = value; }
        public string ResponseType { get => this["ResponseType"] ?? "id_token"; set => this["ResponseType"] = value; }
        public string ClientId { get => this["ClientId"]; set => this["ClientId"] = value; }
        public string ClientSecret { get => this["ClientSecret"]; set => this["ClientSecret"] = value; }
        public string Scope { get => this["Scope"] ?? "openid"; set => this["Scope"] = value; }
        public bool GetClaimsFromUserInfoEndpoint { get => this["GetClaimsFromUserInfoEndpoint"] == "true"; set => this["GetClaimsFromUserInfoEndpoint"] = value ? "true" : "false"; }
        public bool UsePkce { get => this["UsePkce"] != "false"; set => this["UsePkce"] = value ? "true" : "false"; }
    }
}
#endif
