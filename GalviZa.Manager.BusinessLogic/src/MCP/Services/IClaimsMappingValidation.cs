/*
 * Adds or removes claim mappings in a string-to-string dictionary, working from lists of
 * ClaimMappingMcpDto; adding is asynchronous and removing is not.
 */
using GalviZa.Manager.BusinessLogic.MCP.Dtos;

namespace GalviZa.Manager.BusinessLogic.MCP.Services;

public interface IClaimsMappingValidation
{
    Task AddClaimMappings(Dictionary<string, string> claimMappingsEntity, List<ClaimMappingMcpDto> claimMappingsToAdd);
    void RemoveClaimMappings(Dictionary<string, string> claimMappingsEntity, List<ClaimMappingMcpDto> claimMappingsToRemove);
}
