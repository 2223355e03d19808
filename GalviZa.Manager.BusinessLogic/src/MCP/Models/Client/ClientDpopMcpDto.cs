/*
 * Carries a client's DPoP settings as three nullable values, so each one can be absent rather than
 * defaulting to false, zero or an empty mode.
 */
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client
{
    public class ClientDpopMcpDto
    {
        [Description("")]
        public bool? RequireDPoP { get; set; }

        [Description("Options are: Custom, Iat, Nonce or IatAndNonce")]
        public string? ValidationMode { get; set; }

        [Description("Used when validating proof tokens 'iat' claim value for this client")]
        public int? ClockSkew { get; set; }
    }
}
