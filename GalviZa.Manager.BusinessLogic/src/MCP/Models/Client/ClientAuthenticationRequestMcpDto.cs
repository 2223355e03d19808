using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client;

/// <summary>
/// The full authentication request settings, for the client kinds that have PKCE and pushed
/// authorization settings (web, browser and single-page applications).
/// </summary>
public class ClientAuthenticationRequestMcpDto : BaseClientAuthenticationRequestMcpDto
{
    [Description("Require PKCE")]
    public bool RequirePkce { get; set; }

    [Description("If PKCE is allowed to use plain text as code challenge method")]
    public bool AllowPlainTextInPkce { get; set; }

    [Description("Requires the client to use PAR (Pushed Authorization Request)")]
    public bool RequirePushAuthorizationRequests { get; set; }

    [Description("PAR lifetime in seconds. When is not set, the global default is used.")]
    public int? ParLifetime { get; set; }
}
