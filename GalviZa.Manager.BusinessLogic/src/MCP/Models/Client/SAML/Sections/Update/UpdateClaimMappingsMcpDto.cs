using System.Collections.Generic;
using System.ComponentModel;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections.Update
{
    /// <summary>
    /// Update model for SAML claim mappings; null lists change nothing.
    /// </summary>
    public class UpdateClaimMappingsMcpDto
    {
        [Description("Claim Mappings to add by local claim type")]
        public List<ClaimMappingMcpDto> AddClaimMappings { get; set; }

        /// <summary>
        /// Removal is keyed by local claim type.
        /// </summary>
        [Description("Claim Mappings to remove by local claim type")]
        public List<ClaimMappingMcpDto> RemoveClaimMappings { get; set; }
    }
}
