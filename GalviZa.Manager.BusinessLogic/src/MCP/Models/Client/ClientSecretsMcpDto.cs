/*
 * Reports whether a client needs a secret and holds its entries; RequireSecret is a plain bool, so
 * an unset value reads as false.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client
{
    [Description("Client secrets configuration")]
    public class ClientSecretsMcpDto
    {
        [Description("Whether a secret is required for this client")]
        public bool RequireSecret { get; set; }

        [Description("Secrets to add to the client")]
        public List<SecretMcpDto> Secrets { get; set; }
    }
}
