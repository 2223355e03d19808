using System.Text.Json.Serialization;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client;

/// <summary>
/// The shape for a client of any other type: every settings section, in the order the other
/// client shapes give them.
/// </summary>
public class ClientMcpDto : BaseClientMcpDto
{
    /// <summary>
    /// Members without JsonPropertyOrder count as order 0, so base members with no attribute are
    /// written before these sections. Every section is required, so System.Text.Json rejects input
    /// missing any of them, and code creating this type must set all of them.
    /// </summary>
    [JsonPropertyOrder(3)]
    public required ClientApplicationUrlsMcpDto ApplicationUrls { get; set; }
    [JsonPropertyOrder(4)]
    public required ClientSecretsMcpDto SecretsSettings { get; set; }
    [JsonPropertyOrder(5)]
    public required ClientCibaMcpDto CibaSettings { get; set; }
    [JsonPropertyOrder(6)]
    public required ClientAuthenticationRequestMcpDto AuthenticationRequestsSettings { get; set; }
    [JsonPropertyOrder(6)]
    public required ClientConsentMcpDto ConsentSettings { get; set; }
    [JsonPropertyOrder(7)]
    public required ClientTokensMcpDto TokensSettings { get; set; }
    [JsonPropertyOrder(8)]
    public required ClientRefreshTokensMcpDto RefreshTokensSettings { get; set; }
    [JsonPropertyOrder(9)]
    public required ClientSingleSignOutMcpDto SingleSignOutSettings { get; set; }
    [JsonPropertyOrder(11)]
    public required ClientClaimsMcpDto ClaimsSettings { get; set; }
    [JsonPropertyOrder(12)]
    public required ClientIdentityProvidersMcpDto IdentityProvidersSettings { get; set; }
    [JsonPropertyOrder(13)]
    public required ClientDeviceFlowMcpDto DeviceFlowSettings { get; set; }
    [JsonPropertyOrder(14)]
    public required ClientDpopMcpDto DpopSettings { get; set; }
    [JsonPropertyOrder(15)]
    public required ClientOthersMcpDto OthersSettings { get; set; }
}
