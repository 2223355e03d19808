/*
 * Holds a client's sign-in options: a nullable switch for local credentials and a nullable list of
 * the external identity provider names the client accepts.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client
{
    [Description("")]
    public class ClientIdentityProvidersMcpDto
    {
        [Description("Allow IdentityServer local credentials (e.g. username and password)")]
        public bool? EnableLocalLogin { get; set; }

        [Description("Allowed external identity providers")]
        public List<string>? IdentityProviders { get; set; }
    }
}
