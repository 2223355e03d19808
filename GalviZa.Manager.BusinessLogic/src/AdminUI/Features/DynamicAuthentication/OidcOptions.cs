using System.Collections.Generic;
using System.Text.Json;

namespace AdminUI.Features.DynamicAuthentication
{
    /// <summary>
    /// The console's full form of an OIDC provider's options: the Duende form with the handler
    /// settings the Cydetra store keeps (paths and schemes as text, the metadata refresh interval in
    /// seconds, the pushed authorization behaviour as its number).
    /// </summary>
    public class OidcOptions : DuendeOidcOptions
    {
        public string CallbackPath { get; set; }
        public string SignInScheme { get; set; }
        public string SignOutScheme { get; set; }
        public string RemoteSignOutPath { get; set; }
        public string SignedOutRedirectUri { get; set; }
        public string SignedOutCallbackPath { get; set; }
        public bool RefreshMetadataOnIssuerKeyNotFound { get; set; }
        public bool SaveTokens { get; set; }
        public bool UseTokenLifetime { get; set; }
        public bool SkipUnrecognizedRequests { get; set; }
        public bool DisableTelemetry { get; set; }
        public string Resource { get; set; }
        public string ResponseMode { get; set; }
        public string Prompt { get; set; }
        public bool MapInboundClaims { get; set; }
        public double? MetadataRefreshInterval { get; set; }
        public int? PushedAuthorizationBehavior { get; set; }
        public IDictionary<string, string> AdditionalAuthorizationParameters { get; set; }
        public IDictionary<string, JsonElement> Properties { get; set; }
    }
}
