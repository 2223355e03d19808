/*
 * Reads out a WS-Federation client's token settings as four strings, plus its list of claim
 * mappings, matching the fields UpdateWsFedMcpDto changes.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.WsFed
{
    public class WsFedMcpDto
    {
        public string TokenType { get; set; }

        public string SignatureAlgorithm { get; set; }

        public string DigestAlgorithm { get; set; }

        public string SamlNameIdFormat { get; set; }
        public List<ClaimMappingMcpDto> ClaimMappings { get; set; }
    }
}
