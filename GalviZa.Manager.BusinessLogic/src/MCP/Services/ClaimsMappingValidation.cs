/*
 * Validates claim mappings and adds them to, or removes them from, a dictionary keyed by claim
 * type with SAML attribute names as values. Additions are checked one at a time, and the first
 * invalid entry throws an McpException, leaving entries added earlier in that call in place.
 * Removals never throw and skip pairs that are not present. Both methods change the caller's
 * dictionary in place.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.BusinessLogic.Constants;
using ModelContextProtocol;

namespace GalviZa.Manager.BusinessLogic.MCP.Services
{
    public class ClaimsMappingValidation : IClaimsMappingValidation
    {
        private readonly IClaimTypeService _claimTypeService;

        public ClaimsMappingValidation(IClaimTypeService claimTypeService)
        {
            _claimTypeService = claimTypeService;
        }

        public async Task AddClaimMappings(Dictionary<string, string> claimMappingsEntity, List<ClaimMappingMcpDto> claimMappingsToAdd)
        {
            if (claimMappingsToAdd != null && claimMappingsToAdd.Any())
            {
                foreach (var mapping in claimMappingsToAdd)
                {
                    if (string.IsNullOrWhiteSpace(mapping.ClaimType) || string.IsNullOrWhiteSpace(mapping.SamlAttributeName))
                    {
                        throw new McpException("Both Claim Type and SAML Attribute Name are required for claim mappings.");
                    }

                    // A null result from the claim type service marks the claim type as unknown.
                    var claimTypeExists = await _claimTypeService.Get(mapping.ClaimType, null);
                    if (claimTypeExists == null)
                    {
                        throw new McpException($"Claim Type '{mapping.ClaimType}' does not exist in AdminUI.");
                    }

                    // Earlier entries from the same list are already in the dictionary, so a claim
                    // type repeated within the list also fails here, and the Add below never meets
                    // a duplicate key.
                    var existingMapping = claimMappingsEntity.Any(existingMapping => existingMapping.Key == mapping.ClaimType);
                    if (existingMapping)
                    {
                        throw new McpException($"Claim Mapping for Claim Type '{mapping.ClaimType}' already exists.");
                    }

                    if (!SamlClaimTypes.GetAll().Contains(mapping.SamlAttributeName))
                    {
                        throw new McpException($"SAML Attribute Name '{mapping.SamlAttributeName}' is not a recognized SAML attribute.");

                    }

                    claimMappingsEntity.Add(mapping.ClaimType, mapping.SamlAttributeName);
                }
            }
        }

        public void RemoveClaimMappings(Dictionary<string, string> claimMappingsEntity, List<ClaimMappingMcpDto> claimMappingsToRemove)
        {
            if (claimMappingsToRemove != null && claimMappingsToRemove.Any())
            {
                foreach (var mappingToRemove in claimMappingsToRemove)
                {
                    // Both key and value must match, so a claim type mapped to a different
                    // attribute stays. With no match, FirstOrDefault returns a default pair with a
                    // null key, which the check below skips.
                    var existingClaimMapping = claimMappingsEntity.FirstOrDefault(cm =>
                        cm.Key == mappingToRemove.ClaimType && cm.Value == mappingToRemove.SamlAttributeName);
                    if (!string.IsNullOrWhiteSpace(existingClaimMapping.Key))
                    {
                        claimMappingsEntity.Remove(existingClaimMapping.Key);
                    }
                }
            }
        }
    }
}
