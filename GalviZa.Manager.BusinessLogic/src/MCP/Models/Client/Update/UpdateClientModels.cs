/*
 * Collects the input types for changing an existing client, one per settings area: details, URLs,
 * authentication requests, CIBA, claims, consent, device flow, DPoP, identity providers, other
 * options, refresh tokens, relying party, resources, secrets and tokens. Single settings are
 * nullable values or plain strings, so a field can be left absent. List settings come as
 * Add/Remove pairs, so changes are stated as additions and removals, not as a full replacement
 * list. The Description attributes carry the text a caller sees for each field, including allowed
 * values.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;

#region BASE UPDATE

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// A nullable RequireSecret lets this base type leave the flag absent; UpdateSecretsMcpDto
    /// inherits it and adds the AddSecrets list.
    /// </summary>
    [Description("Client secret settings. To add or remove secrets, use the webapp.")]
    public class BaseUpdateSecretsMcpDto
    {
        [Description("Whether a secret is required for this client")]
        public bool? RequireSecret { get; set; }
    }
}

#endregion

#region API UPDATE

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Every URL kind except the initiate-login URI comes as an Add/Remove pair of string lists;
    /// that URI is replaced whole through NewInitiateLoginUri.
    /// </summary>
    [Description("Contains options to update the URLs used for the application")]
    public class UpdateApplicationUrlsMcpDto
    {
        [Description("It is an optional URI used to enable identity-provider initiated sign-in. It must start with https://")]
        public string NewInitiateLoginUri { get; set; }

        [Description("Callback URLs to add")]
        public List<string> AddCallbackUrls { get; set; }

        [Description("Callback URLs to remove")]
        public List<string> RemoveCallbackUrls { get; set; }

        [Description("Post-Logout URLs to add")]
        public List<string> AddPostLogoutUrls { get; set; }

        [Description("Post-Logout URLs to remove")]
        public List<string> RemovePostLogoutUrls { get; set; }

        [Description("Allowed CORS URLs to add")]
        public List<string> AddCorsPolicyUrls { get; set; }

        [Description("Allowed CORS URLs to remove")]
        public List<string> RemoveCorsPolicyUrls { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    [Description("Contains options to update the authentication requests configuration of the client")]
    public class UpdateAuthenticationRequestMcpDto
    {
        /// <summary>
        /// Grant types are raw strings, so the URN forms must be given in full, for example
        /// urn:ietf:params:oauth:grant-type:device_code rather than a short name.
        /// </summary>
        [Description("Grant Types to add. Allowed values are: implicit, hybrid, authorization_code, client_credentials, password, urn:ietf:params:oauth:grant-type:device_code, urn:openid:params:grant-type:ciba")]
        public List<string> AddGrantTypes { get; set; }

        [Description("Grant Types to remove")]
        public List<string> RemoveGrantTypes { get; set; }

        [Description("Require PKCE")]
        public bool? RequirePkce { get; set; }

        /// <summary>
        /// Separate from RequirePkce; both are nullable, so either can be sent alone.
        /// </summary>
        [Description("If PKCE is allowed to use plain text as code challenge method")]
        public bool? AllowPlainTextInPkce { get; set; }

        [Description("Requires the client to use PAR (Pushed Authorization Request). It can't be used to opt out as PAR is required if required globally or on client level.")]
        public bool? RequirePushAuthorizationRequests { get; set; }

        /// <summary>
        /// Null means no value was given, and per the description the global default then applies;
        /// a value is in seconds, so 90 is a minute and a half.
        /// </summary>
        [Description("PAR lifetime in seconds. When is not set, the global default is used.")]
        public int? NewParLifetime { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Both CIBA values are nullable integers in seconds; NewCibaLifetime 300 with
    /// NewPollingInterval 5 gives a client up to 60 polls before the request lapses.
    /// </summary>
    public class UpdateCibaMcpDto
    {
        [Description("Use to change the lifetime of a CIBA Authentication Request. Value is in seconds.")]
        public int? NewCibaLifetime { get; set; }

        [Description("Use to change the number of seconds that the client must wait between two polling requests.")]
        public int? NewPollingInterval { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Claim changes come as AddClaims and RemoveClaims lists of ClaimMcpDto entries, with
    /// AlwaysSendClaims and PrefixClaims as single values set alongside them.
    /// </summary>
    [Description("Client Claims Configuration")]
    public class UpdateClaimsMcpDto
    {
        [Description("Allow client claims to be sent for all grant types")]
        public bool? AlwaysSendClaims { get; set; }

        [Description("Optional. Choose the text to prefix the claim types for this client")]
        public string PrefixClaims { get; set; }

        [Description("Claims to add")]
        public List<ClaimMcpDto> AddClaims { get; set; }

        [Description("Claims to remove")]
        public List<ClaimMcpDto> RemoveClaims { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Two URL strings and three optional values shape the consent screen; NewConsentTokenLifetime
    /// is in seconds, so 2592000 keeps a given consent for 30 days.
    /// </summary>
    [Description("Contains configuration for the user consent screen")]
    public class UpdateConsentMcpDto
    {
        [Description("Use to change the Application URL that will be seen on consent screens")]
        public string NewDisplayUrl { get; set; }

        [Description("Use to change the Application logo that will be seen on consent screens. These protocols rely upon TLS in production")]
        public string NewLogoUrl { get; set; }

        /// <summary>
        /// RequireConsent and RememberConsent are nullable, so a request can change one without
        /// stating the other.
        /// </summary>
        [Description("Use to change if a consent screen is required")]
        public bool? RequireConsent { get; set; }

        [Description("Use to change if the consent screen is remembered after consent is given")]
        public bool? RememberConsent { get; set; }

        [Description("Use to change the lifetime in seconds for the consent token. This sets how long the consent given by the user is valid for.")]
        public int? NewConsentTokenLifetime { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Enabled is nullable, so a state change is optional; each of the three New... strings
    /// replaces one text field of the client.
    /// </summary>
    [Description("Basic details of the client to update")]
    public class UpdateDetailsMcpDto
    {
        [Description("Use to change the state of the client to enabled or disabled")]
        public bool? Enabled { get; set; }

        [Description("Use to change the unique client identifier")]
        public string NewClientId { get; set; }

        [Description("Use to change the display name of the client")]
        public string NewClientName { get; set; }

        [Description("Use to change the free description of the client")]
        public string NewDescription { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Holds a nullable lifetime in seconds and a generator type name kept as a free string;
    /// DeviceFlowRequestLifetime 300 gives the user five minutes to enter the code.
    /// </summary>
    [Description("")]
    public class UpdateDeviceFlowMcpDto
    {
        [Description("The lifetime of the device flow user code in seconds.")]
        public int? DeviceFlowRequestLifetime { get; set; }

        [Description("Overrides default type used to generate user codes for device flow.")]
        public string UserCodeGeneratorType { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Mirrors ClientDpopMcpDto with the two value fields renamed New...; NewValidationMode is a
    /// string, so the four listed modes are not enforced here.
    /// </summary>
    public class UpdateDpopMcpDto
    {
        [Description("Use to change if DPoP is required for this client")]
        public bool? RequireDPoP { get; set; }

        [Description("Use to change the DPOP validation mode. Options are: Custom, Iat, Nonce or IatAndNonce")]
        public string NewValidationMode { get; set; }

        [Description("Used when validating proof tokens 'iat' claim value for this client")]
        public int? NewClockSkew { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Matches ClientIdentityProvidersMcpDto, but the provider list is split into nullable
    /// AddIdentityProviders and RemoveIdentityProviders lists of names.
    /// </summary>
    [Description("")]
    public class UpdateIdentityProvidersMcpDto
    {
        [Description("Allow IdentityServer local credentials (e.g. username and password)")]
        public bool? EnableLocalLogin { get; set; }

        [Description("Identity Providers to add")]
        public List<string>? AddIdentityProviders { get; set; }

        [Description("Identity Providers to remove")]
        public List<string>? RemoveIdentityProviders { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// SsoLifetime is a nullable number of seconds, so 28800 allows eight hours between challenges;
    /// PairWiseSubjectSalt is a plain string.
    /// </summary>
    [Description("Contains options for other settings of the client")]
    public class UpdateOthersMcpDto
    {
        [Description("Lifetime in seconds between user authentication challenges. Defaults to IdentityServer session lifetime")]
        public int? SsoLifetime { get; set; }

        [Description("The salt value used when generating pairwise subject IDs")]
        public string PairWiseSubjectSalt { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Refresh-token changes come as six optional values; the lifetimes are in seconds, so
    /// NewAbsoluteRefreshTokenLifetime 2592000 is 30 days and NewSlidingRefreshTokenLifetime
    /// 1296000 is 15 days.
    /// </summary>
    [Description("")]
    public class UpdateRefreshTokensMcpDto
    {
        [Description("If true enables refresh tokens")]
        public bool? AllowOfflineAccess { get; set; }

        [Description("Update the claims in the Access Token when the token is renewed")]
        public bool? UpdateAccessTokenClaimsOnRefresh { get; set; }

        [Description("Use to change the absolute lifetime of a refresh token. This is in seconds")]
        public int? NewAbsoluteRefreshTokenLifetime { get; set; }

        [Description("When false Refresh Tokens can only be used once. It is recommended to keep this false for security best practice")]
        public bool? RefreshTokenCanBeReused { get; set; }

        /// <summary>
        /// All of these are nullable, so a request can set the sliding lifetime without touching
        /// this flag, or the reverse.
        /// </summary>
        [Description("Set token expiration to sliding enabling the value for sliding expiration lifetime alongside the absolute one")]
        public bool? EnableSlidingTokenExpiry { get; set; }

        [Description("Use to change the sliding expiration lifetime. This is in seconds")]
        public int? NewSlidingRefreshTokenLifetime { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Gives four replacement strings for token type, signature algorithm, digest algorithm and
    /// NameID format, plus Add/Remove lists of ClaimMappingMcpDto entries.
    /// </summary>
    [Description("Update Relying Party settings")]
    public class UpdateRelyingPartyMcpDto
    {
        [Description("Use to change the token type issued to this relying party. Options are: 'default', 'SAML1.1' or 'SAML2.0'")]
        public string NewTokenType { get; set; }

        [Description("Use to change the signature algorithm used to sign tokens issued to this relying party. Options are: 'default', 'RSA-SHA256', 'RSA-SHA384' or 'RSA-SHA512'")]
        public string NewSignatureAlgorithm { get; set; }

        [Description("Use to change the digest algorithm used to sign tokens issued to this relying party. Options are: 'default', 'RSA-SHA256', 'RSA-SHA384' or 'RSA-SHA512'")]
        public string NewDigestAlgorithm { get; set; }

        [Description("Use to change the SAML NameID format used for this relying party")]
        public string NewSamlNameIdFormat { get; set; }

        [Description("Claim Mappings to add by local claim type")]
        public List<ClaimMappingMcpDto> AddClaimMappings { get; set; }

        [Description("Claim Mappings to remove by local claim type")]
        public List<ClaimMappingMcpDto> RemoveClaimMappings { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Identity resources and API scopes each get an Add and a Remove list of names; unlike
    /// ClientResourcesMcpDto, no JsonIgnore is set, so null lists are written as null unless
    /// serializer options say otherwise.
    /// </summary>
    public class UpdateResourcesMcpDto
    {
        [Description("Identity Resources to add")]
        public List<string> AddIdentityResources { get; set; }

        [Description("Identity Resources to remove")]
        public List<string> RemoveIdentityResources { get; set; }

        [Description("Scopes from APIs (Protected Resources) to add")]
        public List<string> AddApiScopes { get; set; }

        [Description("Scopes from APIs (Protected Resources) to remove")]
        public List<string> RemoveApiScopes { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Inherits the nullable RequireSecret and adds AddSecrets as plain strings, unlike
    /// ClientSecretsMcpDto, which holds SecretMcpDto entries.
    /// </summary>
    [Description("Client secret settings")]
    public class UpdateSecretsMcpDto : BaseUpdateSecretsMcpDto
    {
        [Description("Secrets to add to the client")]
        public List<string> AddSecrets { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    /// <summary>
    /// Token changes: signing algorithms as Add/Remove lists, plus single nullable values for
    /// lifetimes in seconds, the access-token type and three flags; NewAccessTokenLifetime 3600 is
    /// one hour.
    /// </summary>
    [Description("Client token settings")]
    public class UpdateTokensMcpDto
    {
        [Description("Allowed identity token signing algorithms to add")]
        public List<string>? AddIdentityTokenSigningAlgorithms { get; set; }

        [Description("Allowed identity token signing algorithms to remove")]
        public List<string>? RemoveIdentityTokenSigningAlgorithms { get; set; }

        [Description("Identity token lifetime in seconds")]
        public int? NewIdentityTokenLifetime { get; set; }

        [Description("Access token lifetime in seconds")]
        public int? NewAccessTokenLifetime { get; set; }

        /// <summary>
        /// Takes 'JWT' or 'Reference' as a string; this type does not reject other text.
        /// </summary>
        [Description("Use to change the Access Token Type. Options are 'JWT' or 'Reference'")]
        public string? ChangeAccessTokenType { get; set; }

        [Description("Include JWT ID in access tokens")]
        public bool? IncludeJwtId { get; set; }

        [Description("Allow access tokens to be sent via browser")]
        public bool? AllowAccessTokensToBeSentViaBrowser { get; set; }

        [Description("Always include user claims in ID token")]
        public bool? AlwaysIncludeUserClaimsInIdToken { get; set; }

        [Description("Use to change the Authorization code lifetime in seconds")]
        public int? NewAuthorizationCodeLifetime { get; set; }
    }
}

#endregion
