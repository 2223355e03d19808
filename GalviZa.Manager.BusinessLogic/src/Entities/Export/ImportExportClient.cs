using System.Collections.Generic;
using System.Text.Json.Serialization;
using GalviZa.Manager.BusinessLogic.Converters;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services;

namespace GalviZa.Manager.BusinessLogic.Entities.Export
{
    /// <summary>
    /// A client as exported and imported, with its WS-Federation relying party or SAML service
    /// provider when it has one. Secrets are never exported: HadSecrets only says there were some.
    /// </summary>
    public class ImportExportClient
    {
        [IgnorePropertyComparison]
        public string Id { get; set; }
        public GenericClientType ClientType { get; set; }
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string Description { get; set; }
        public string ClientUri { get; set; }
        public string LogoUri { get; set; }
        public bool Enabled { get; set; }
        public bool NonEditable { get; set; }
        public string ProtocolType { get; set; }
        public bool RequireClientSecret { get; set; }
        public bool RequireConsent { get; set; }
        public bool AllowRememberConsent { get; set; }
        /// <summary>
        /// Null means not set, which is distinct from zero.
        /// </summary>
        public int? ConsentLifetime { get; set; }
        public bool RequirePkce { get; set; }
        public bool AllowPlainTextPkce { get; set; }
        public bool AllowAccessTokensViaBrowser { get; set; }
        public bool AllowOfflineAccess { get; set; }
        public bool AlwaysIncludeUserClaimsInIdToken { get; set; }
        public bool AlwaysSendClientClaims { get; set; }
        public string ClientClaimsPrefix { get; set; }
        public bool EnableLocalLogin { get; set; }
        public bool IncludeJwtId { get; set; }
        public string PairWiseSubjectSalt { get; set; }
        public string FrontChannelLogoutUri { get; set; }
        public bool FrontChannelLogoutSessionRequired { get; set; }
        public string BackChannelLogoutUri { get; set; }
        public bool BackChannelLogoutSessionRequired { get; set; }
        public int IdentityTokenLifetime { get; set; }
        public int AccessTokenLifetime { get; set; }
        public int AuthorizationCodeLifetime { get; set; }
        public int AbsoluteRefreshTokenLifetime { get; set; }
        public int SlidingRefreshTokenLifetime { get; set; }
        public bool UpdateAccessTokenClaimsOnRefresh { get; set; }
        public AccessTokenType AccessTokenType { get; set; }
        public TokenUsage RefreshTokenUsage { get; set; }
        public TokenExpiration RefreshTokenExpiration { get; set; }
        public int? DeviceCodeLifetime { get; set; }
        public string UserCodeType { get; set; }
        public int? UserSSOLifetime { get; set; }
        public int? CibaLifetime { get; set; }
        public int? PollingInterval { get; set; }
        /// <summary>
        /// These start as empty lists, so a JSON document without the array gives an empty
        /// collection. An explicit null in the JSON still sets null.
        /// </summary>
        public IReadOnlyCollection<string> AllowedGrantTypes { get; set; } = new List<string>();
        public IReadOnlyCollection<string> AllowedScopes { get; set; } = new List<string>();
        public IReadOnlyCollection<string> AllowedCorsOrigins { get; set; } = new List<string>();
        public IReadOnlyCollection<string> RedirectUris { get; set; } = new List<string>();
        public IReadOnlyCollection<string> PostLogoutRedirectUris { get; set; } = new List<string>();
        public IReadOnlyCollection<string> IdentityProviderRestrictions { get; set; } = new List<string>();
        public IReadOnlyCollection<string> AllowedIdentityTokenSigningAlgorithms { get; set; } = new List<string>();

        /// <summary>
        /// Stored as a list of pairs, not a dictionary, so one claim type may appear with several
        /// values and in a fixed order.
        /// </summary>
        [JsonConverter(typeof(ReadOnlyCollectionOfKeyValuePairConverter))]
        public IReadOnlyCollection<KeyValuePair<string, string>> Claims { get; set; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Pairs as for Claims, so duplicate property keys survive export and import.
        /// </summary>
        [JsonConverter(typeof(ReadOnlyCollectionOfKeyValuePairConverter))]
        public IReadOnlyCollection<KeyValuePair<string, string>> Properties { get; set; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Either may be null, as a client has one only for WS-Federation or SAML.
        /// </summary>
        public ImportExportRelyingParty RelyingParty { get; set; }
        public ImportExportServiceProvider ServiceProvider { get; set; }

        [IgnorePropertyComparison]
        public bool HadSecrets { get; set; }
    }
}
