/*
 * Groups a client's front-channel and back-channel logout endpoints, each with a nullable flag for
 * sending the session ID; the URIs are plain strings, so this type checks no format.
 */
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client
{
    [Description("")]
    public class ClientSingleSignOutMcpDto
    {
        [Description("Endpoint IdentityServer will call in a browser iframe when single sign-out is triggered")]
        public string FrontChannelLogoutUri { get; set; }

        [Description("Enable to send the session ID during single sign-out")]
        public bool? FrontChannelLogoutSessionRequired { get; set; }

        [Description("Endpoint IdentityServer will call via HTTP when single sign-out is triggered")]
        public string BackChannelLogoutUri { get; set; }

        [Description("Enable to send the session ID during single sign-out")]
        public bool? BackChannelLogoutSessionRequired { get; set; }
    }
}
