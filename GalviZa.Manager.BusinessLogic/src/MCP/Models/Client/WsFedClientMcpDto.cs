/*
 * Extends the base client fields with URL, WS-Federation, identity-provider and other settings;
 * none is required, and the JsonPropertyOrder values 9, 10, 12 and 13 fix their output order.
 */
using System.Text.Json.Serialization;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.WsFed;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client
{
    public class WsFedClientMcpDto : BaseClientMcpDto
    {
        [JsonPropertyOrder(9)]
        public ClientApplicationUrlsMcpDto ApplicationUrls { get; set; }

        [JsonPropertyOrder(10)]
        public WsFedMcpDto WsFederationSettings { get; set; }

        [JsonPropertyOrder(12)]
        public ClientIdentityProvidersMcpDto IdentityProvidersSettings { get; set; }

        [JsonPropertyOrder(13)]
        public ClientOthersMcpDto OthersSettings { get; set; }
    }
}
