/*
 * Defines the JSON shapes used to read and write client configuration over MCP, one class per
 * client type, each built on a shared base of id, details and resources. JsonPropertyOrder numbers
 * fix where each section appears in the serialized JSON: the base sections take 0 to 2, and each
 * type picks numbers from a shared range of 3 to 15, skipping the slots for sections it does not
 * have. Required properties must be set by object initializers and must be present when
 * System.Text.Json deserializes, so a missing section throws there. The smaller settings classes
 * at the end carry Description attributes that give readable text for each field.
 */
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client;

/// <summary>
/// Holds the sections every client type carries; orders 0 to 2 put them first in the JSON, since
/// every derived section uses 3 or higher.
/// </summary>
public class BaseClientMcpDto
{
    /// <summary>
    /// As a required member, Id must be set in any object initializer, and deserializing JSON that
    /// lacks it throws a JsonException.
    /// </summary>
    [JsonPropertyOrder(0)]
    public required string Id { get; set; }
    [JsonPropertyOrder(1)]
    public required ClientDetailsMcpDto Details { get; set; }
    [JsonPropertyOrder(2)]
    public required ClientResourcesMcpDto Resources { get; set; }
}

/// <summary>
/// Unlike the other client types, SAML adds only nullable, non-required sections, so a payload with
/// just the base sections is valid for this type.
/// </summary>
public class SamlClientMcpDto : BaseClientMcpDto
{
    [JsonPropertyOrder(10)]
    public SamlMcpDto? SamlSettings { get; set; }
    [JsonPropertyOrder(12)]
    public ClientIdentityProvidersMcpDto? IdentityProvidersSettings { get; set; }
    [JsonPropertyOrder(15)]
    public ClientOthersMcpDto? OthersSettings { get; set; }
}

/// <summary>
/// CIBA clients carry secrets, CIBA polling settings, grant types, tokens, claims, DPoP and other
/// settings, but no application URLs or consent section.
/// </summary>
public class CibaClientMcpDto : BaseClientMcpDto
{
    [JsonPropertyOrder(4)]
    public required ClientSecretsMcpDto SecretsSettings { get; set; }
    [JsonPropertyOrder(5)]
    public required ClientCibaMcpDto CibaSettings { get; set; }
    [JsonPropertyOrder(6)]
    public required BaseClientAuthenticationRequestMcpDto AuthenticationRequestsSettings { get; set; }
    [JsonPropertyOrder(8)]
    public required ClientTokensMcpDto TokensSettings { get; set; }
    [JsonPropertyOrder(11)]
    public required ClientClaimsMcpDto ClaimsSettings { get; set; }
    [JsonPropertyOrder(14)]
    public required ClientDpopMcpDto DpopSettings { get; set; }
    [JsonPropertyOrder(15)]
    public required ClientOthersMcpDto OthersSettings { get; set; }
}

/// <summary>
/// Machine clients take BaseClientOthersMcpDto, which holds only SsoLifetime, where most other
/// types take ClientOthersMcpDto; they also have no URLs, consent or identity provider section.
/// </summary>
public class MachineClientMcpDto : BaseClientMcpDto
{
    [JsonPropertyOrder(4)]
    public required ClientSecretsMcpDto SecretsSettings { get; set; }
    [JsonPropertyOrder(5)]
    public required BaseClientAuthenticationRequestMcpDto AuthenticationRequestsSettings { get; set; }
    [JsonPropertyOrder(7)]
    public required ClientTokensMcpDto TokensSettings { get; set; }
    [JsonPropertyOrder(10)]
    public required ClientClaimsMcpDto ClaimsSettings { get; set; }
    [JsonPropertyOrder(13)]
    public required ClientDpopMcpDto DpopSettings { get; set; }
    [JsonPropertyOrder(14)]
    public required BaseClientOthersMcpDto OthersSettings { get; set; }
}

/// <summary>
/// Native clients carry the widest set: URLs, secrets, consent, refresh tokens, single sign-out,
/// identity providers and DPoP among them.
/// </summary>
public class NativeClientMcpDto : BaseClientMcpDto
{
    [JsonPropertyOrder(3)]
    public required ClientApplicationUrlsMcpDto ApplicationUrls { get; set; }
    [JsonPropertyOrder(4)]
    public required ClientSecretsMcpDto SecretsSettings { get; set; }
    [JsonPropertyOrder(5)]
    public required BaseClientAuthenticationRequestMcpDto AuthenticationRequestsSettings { get; set; }
    [JsonPropertyOrder(6)]
    public required ClientConsentMcpDto ConsentSettings { get; set; }
    [JsonPropertyOrder(7)]
    public required ClientTokensMcpDto TokensSettings { get; set; }
    [JsonPropertyOrder(8)]
    public required ClientRefreshTokensMcpDto RefreshTokensSettings { get; set; }
    [JsonPropertyOrder(9)]
    public required ClientSingleSignOutMcpDto SingleSignOutSettings { get; set; }
    [JsonPropertyOrder(10)]
    public required ClientClaimsMcpDto ClaimsSettings { get; set; }
    [JsonPropertyOrder(11)]
    public required ClientIdentityProvidersMcpDto IdentityProvidersSettings { get; set; }
    [JsonPropertyOrder(13)]
    public required ClientDpopMcpDto DpopSettings { get; set; }
    [JsonPropertyOrder(14)]
    public required ClientOthersMcpDto OthersSettings { get; set; }
}

/// <summary>
/// Device clients are the only type here with a device flow section, and they have no DPoP or
/// single sign-out section.
/// </summary>
public class DeviceClientMcpDto : BaseClientMcpDto
{
    [JsonPropertyOrder(3)]
    public required ClientApplicationUrlsMcpDto ApplicationUrls { get; set; }
    [JsonPropertyOrder(4)]
    public required ClientSecretsMcpDto SecretsSettings { get; set; }
    [JsonPropertyOrder(6)]
    public required BaseClientAuthenticationRequestMcpDto AuthenticationRequestsSettings { get; set; }
    [JsonPropertyOrder(7)]
    public required ClientConsentMcpDto ConsentSettings { get; set; }
    [JsonPropertyOrder(8)]
    public required ClientTokensMcpDto TokensSettings { get; set; }
    [JsonPropertyOrder(9)]
    public required ClientRefreshTokensMcpDto RefreshTokensSettings { get; set; }
    [JsonPropertyOrder(10)]
    public required ClientDeviceFlowMcpDto DeviceFlowSettings { get; set; }
    [JsonPropertyOrder(11)]
    public required ClientClaimsMcpDto ClaimsSettings { get; set; }
    [JsonPropertyOrder(12)]
    public required ClientIdentityProvidersMcpDto IdentityProvidersSettings { get; set; }
    [JsonPropertyOrder(15)]
    public required ClientOthersMcpDto OthersSettings { get; set; }
}

/// <summary>
/// Legacy clients have single sign-out but no refresh token or DPoP section, so slots 9, 13 and 14
/// stay unused.
/// </summary>
public class LegacyClientMcpDto : BaseClientMcpDto
{
    [JsonPropertyOrder(3)]
    public required ClientApplicationUrlsMcpDto ApplicationUrls { get; set; }
    [JsonPropertyOrder(4)]
    public required ClientSecretsMcpDto SecretsSettings { get; set; }
    [JsonPropertyOrder(6)]
    public required BaseClientAuthenticationRequestMcpDto AuthenticationRequestsSettings { get; set; }
    [JsonPropertyOrder(7)]
    public required ClientConsentMcpDto ConsentSettings { get; set; }
    [JsonPropertyOrder(8)]
    public required ClientTokensMcpDto TokensSettings { get; set; }
    [JsonPropertyOrder(10)]
    public required ClientSingleSignOutMcpDto SingleSignOutSettings { get; set; }
    [JsonPropertyOrder(11)]
    public required ClientClaimsMcpDto ClaimsSettings { get; set; }
    [JsonPropertyOrder(12)]
    public required ClientIdentityProvidersMcpDto IdentityProvidersSettings { get; set; }
    [JsonPropertyOrder(15)]
    public required ClientOthersMcpDto OthersSettings { get; set; }
}

/// <summary>
/// Browser clients have no secrets section, and their request settings use
/// ClientAuthenticationRequestMcpDto instead of the base request type used by the other types.
/// </summary>
public class BrowserClientMcpDto : BaseClientMcpDto
{
    [JsonPropertyOrder(3)]
    public required ClientApplicationUrlsMcpDto ApplicationUrls { get; set; }
    [JsonPropertyOrder(5)]
    public required ClientAuthenticationRequestMcpDto AuthenticationRequestsSettings { get; set; }
    [JsonPropertyOrder(6)]
    public required ClientConsentMcpDto ConsentSettings { get; set; }
    [JsonPropertyOrder(7)]
    public required ClientTokensMcpDto TokensSettings { get; set; }
    [JsonPropertyOrder(9)]
    public required ClientSingleSignOutMcpDto SingleSignOutSettings { get; set; }
    [JsonPropertyOrder(10)]
    public required ClientClaimsMcpDto ClaimsSettings { get; set; }
    [JsonPropertyOrder(11)]
    public required ClientIdentityProvidersMcpDto IdentityProvidersSettings { get; set; }
    [JsonPropertyOrder(13)]
    public required ClientDpopMcpDto DpopSettings { get; set; }
    [JsonPropertyOrder(14)]
    public required ClientOthersMcpDto OthersSettings { get; set; }
}

[Description("Basic details of the client")]
public class ClientDetailsMcpDto
{
    [Description("Indicates whether the client is enabled or disabled")]
    public bool? Enabled { get; set; }
    [Description("Options are: 'ServerSide', 'Machine', 'Native', 'Device', 'BrowserBased', 'CIBA', 'Saml' or 'WsFed'")]
    public required string ClientType { get; set; }
    [Description("The unique client identifier")]
    public string? ClientId { get; set; }
    [Description("The display name of the client")]
    public string? ClientName { get; set; }
    [Description("Free description of the client")]
    public string? Description { get; set; }
}

[Description("Contains the URLs used for the application")]
public class ClientApplicationUrlsMcpDto
{
    [Description("It is an optional URI used to enable identity-provider initiated sign-in")]
    public string? InitiateLoginUri { get; set; }
    /// <summary>
    /// The URL lists are nullable, so a null list and an empty list reach the caller as different
    /// values.
    /// </summary>
    [Description("Callback URLs")]
    public List<string>? CallbackUrls { get; set; }
    [Description("Post-Logout URLs")]
    public List<string>? PostLogoutUrls { get; set; }
    [Description("Allowed CORS URLs")]
    public List<string>? AllowedCorsPolicyUrls { get; set; }
}

[Description("Contains configuration for the user consent screen")]
public class ClientConsentMcpDto
{
    [Description("Application URL that will be seen on consent screens")]
    public string? DisplayUrl { get; set; }
    [Description("Application logo that will be seen on consent screens. These protocols rely upon TLS in production")]
    public string? LogoUrl { get; set; }
    [Description("Specifies if a consent screen is required")]
    public bool? RequireConsent { get; set; }
    [Description("Specifies if the consent screen is remembered after consent is given")]
    public bool? RememberConsent { get; set; }
    /// <summary>
    /// The value is in seconds, so 3600 keeps a given consent valid for one hour.
    /// </summary>
    [Description("Lifetime in seconds for the consent token. This sets how long the consent given by the user is valid for.")]
    public int? ConsentTokenLifetime { get; set; }
}

/// <summary>
/// GrantTypes is required, so deserialization demands the property, but an empty list is still
/// accepted here.
/// </summary>
public class BaseClientAuthenticationRequestMcpDto
{
    [Description("Allowed Grant Types")]
    public required List<string> GrantTypes { get; set; }
}

[Description("Contains options for CIBA settings of the client")]
public class ClientCibaMcpDto
{
    /// <summary>
    /// Both CIBA values are in seconds and nullable; null means the JSON gave no value.
    /// </summary>
    [Description("The lifetime of a CIBA Authentication Request in seconds.")]
    public int? CibaLifetime { get; set; }
    [Description("The number of seconds that the client must wait between two polling requests.")]
    public int? PollingInterval { get; set; }
}

[Description("Client Claims Configuration")]
public class ClientClaimsMcpDto
{
    [Description("Allow client claims to be sent for all grant types")]
    public bool? AlwaysSendClaims { get; set; }
    [Description("Optional. Choose the text to prefix the claim types for this client")]
    public string? PrefixClaims { get; set; }
    /// <summary>
    /// Each entry is a ClaimMcpDto; a null list and an empty list are distinct.
    /// </summary>
    [Description("Claims assigned to the client")]
    public List<ClaimMcpDto>? Claims { get; set; }
}

[Description("Contains options for other settings of the client")]
public class BaseClientOthersMcpDto
{
    /// <summary>
    /// Null leaves the lifetime unset.
    /// </summary>
    [Description("Lifetime in seconds between user authentication challenges. Defaults to IdentityServer session lifetime")]
    public int? SsoLifetime { get; set; }
}

public class ClientDeviceFlowMcpDto
{
    /// <summary>
    /// Seconds; for example, 300 gives a user code five minutes.
    /// </summary>
    [Description("The lifetime of the device flow user code in seconds.")]
    public int? DeviceFlowRequestLifetime { get; set; }
    [Description("Overrides default type used to generate user codes for device flow.")]
    public string? UserCodeGeneratorType { get; set; }
}
