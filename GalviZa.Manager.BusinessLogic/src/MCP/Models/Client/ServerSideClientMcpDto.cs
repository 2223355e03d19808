/*
 * Describes a server-side client as the base client fields plus ten required settings sections,
 * each built from its own DTO; the required modifier makes every object initializer supply all
 * ten.
 */
using System.Text.Json.Serialization;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client
{
    public class ServerSideClientMcpDto : BaseClientMcpDto
    {
        /// <summary>
        /// JsonPropertyOrder makes System.Text.Json write properties in ascending order, and any
        /// member without the attribute counts as 0, so these sections follow such members in the
        /// order 3 to 11 and then 14.
        /// </summary>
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

        [JsonPropertyOrder(14)]
        public required ClientOthersMcpDto OthersSettings { get; set; }
    }
}
