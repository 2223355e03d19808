/*
 * Applies a partial MCP update to the WS-Federation relying party of a client, checking each
 * supplied value before saving. UpdateRelyingParty loads the relying party through the relying
 * party service, converts friendly token type and algorithm names to URIs, and rejects any value
 * outside the supported sets. Claim mappings are then added, after checks against the claim type
 * service and the list of known SAML attributes, and then removed. The entity is saved only when
 * every check passes; any failure throws McpException before the save.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using ModelContextProtocol;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.MCP.Services;

public class WsFedMcpValidator : IWsFedMcpValidator
{
    private readonly IRelyingPartyService _relyingPartyService;

    private readonly IClaimTypeService _claimTypeService;

    public WsFedMcpValidator(IRelyingPartyService relyingPartyService, IClaimTypeService claimTypeService)
    {
        _relyingPartyService = relyingPartyService;
        _claimTypeService = claimTypeService;
    }

    /// <summary>
    /// A null section leaves the client untouched; otherwise the client must be WS-Fed and must
    /// already have a relying party.
    /// </summary>
    public async Task UpdateRelyingParty(Client client, UpdateRelyingPartyMcpDto relyingPartySection)
    {
        if (relyingPartySection == null)
        {
            return; // Skip update
        }

        if (client.ClientType != Entities.Services.GenericClientType.WsFed)
        {
            throw new McpException("Relying Party settings can only be applied to clients of type WS-Fed.");
        }

        // Looks up the relying party by the client's database id, not by its public client id.
        var relyingPartyResult = await _relyingPartyService.FindByClientDbId(client.Id);
        if (relyingPartyResult == null || relyingPartyResult.RelyingParty == null)
        {
            throw new McpException("Relying Party settings could not be applied because no Relying Party was found for this client.");
        }

        var wsFedRelyingParty = relyingPartyResult.RelyingParty;
        // nullable fields - use current value if not provided
        if (!string.IsNullOrWhiteSpace(relyingPartySection.NewTokenType))
        {
            wsFedRelyingParty.TokenType = GetTokenType(relyingPartySection.NewTokenType);
            if (wsFedRelyingParty.TokenType != null &&
                wsFedRelyingParty.TokenType != "urn:oasis:names:tc:SAML:1.0:assertion" &&
                wsFedRelyingParty.TokenType != "urn:oasis:names:tc:SAML:2.0:assertion")
            {
                throw new McpException("The specified token type is not supported for WS-Federation relying parties.");
            }
        }

        if (!string.IsNullOrWhiteSpace(relyingPartySection.NewSignatureAlgorithm))
        {
            // "default" maps to null, which skips the check below and clears the algorithm.
            wsFedRelyingParty.SignatureAlgorithm = GetAlgorithmType(relyingPartySection.NewSignatureAlgorithm);
            if (wsFedRelyingParty.SignatureAlgorithm != null && !RelyingPartyAlgorithms.GetAll().Contains(wsFedRelyingParty.SignatureAlgorithm))
            {
                throw new McpException($"The specified signature algorithm {wsFedRelyingParty.SignatureAlgorithm} is not supported for WS-Federation relying parties.");
            }
        }

        if (!string.IsNullOrWhiteSpace(relyingPartySection.NewDigestAlgorithm))
        {
            wsFedRelyingParty.DigestAlgorithm = GetAlgorithmType(relyingPartySection.NewDigestAlgorithm);
            if (wsFedRelyingParty.DigestAlgorithm != null && !RelyingPartyAlgorithms.GetAll().Contains(wsFedRelyingParty.DigestAlgorithm))
            {
                throw new McpException($"The specified digest algorithm {wsFedRelyingParty.DigestAlgorithm} is not supported for WS-Federation relying parties.");
            }
        }

        // Only null keeps the current format; an empty string replaces it.
        wsFedRelyingParty.SamlNameIdentifierFormat = relyingPartySection.NewSamlNameIdFormat ?? wsFedRelyingParty.SamlNameIdentifierFormat;

        // Additions run before removals, so a mapping named in both lists ends up removed.
        await AddClaimMappings(wsFedRelyingParty.ClaimMapping, relyingPartySection.AddClaimMappings);
        RemoveClaimMappings(wsFedRelyingParty.ClaimMapping, relyingPartySection.RemoveClaimMappings);

        await _relyingPartyService.UpdateRelyingParty(client.Id, wsFedRelyingParty);
    }

    private async Task AddClaimMappings(List<WsFederationClaimMap> wsFedClaimMapping, List<ClaimMappingMcpDto> claimMappingMcpToAdd)
    {
        if (claimMappingMcpToAdd == null || !claimMappingMcpToAdd.Any())
        {
            return;
        }

        foreach (var mapping in claimMappingMcpToAdd)
        {
            if (string.IsNullOrWhiteSpace(mapping.ClaimType) || string.IsNullOrWhiteSpace(mapping.SamlAttributeName))
            {
                throw new McpException("Both Claim Type and SAML Attribute Name are required for claim mappings.");
            }

            // The search result must contain an exact name match; a result holding only partial
            // matches is rejected.
            var claimTypes = await _claimTypeService.Get(mapping.ClaimType, null);
            if (claimTypes == null || !claimTypes.Any() || !claimTypes.Any(c => c.Name == mapping.ClaimType))
            {
                throw new McpException($"Claim Type '{mapping.ClaimType}' does not exist in AdminUI.");
            }

            // The list already includes mappings added earlier in this loop, so the same claim
            // type twice in one request throws on the second entry.
            if (wsFedClaimMapping.Any(existingMapping => existingMapping.OriginalClaimType == mapping.ClaimType))
            {
                throw new McpException($"Claim Mapping for Claim Type '{mapping.ClaimType}' already exists.");
            }

            if (!SamlClaimTypes.GetAll().Contains(mapping.SamlAttributeName))
            {
                throw new McpException($"SAML Attribute Name '{mapping.SamlAttributeName}' is not a recognized SAML attribute.");
            }

            wsFedClaimMapping.Add(new WsFederationClaimMap
            {
                OriginalClaimType = mapping.ClaimType,
                NewClaimType = mapping.SamlAttributeName
            });
        }
    }

    private void RemoveClaimMappings(List<WsFederationClaimMap> wsFedClaimMapping, List<ClaimMappingMcpDto> claimMappingMcpToRemove)
    {
        if (claimMappingMcpToRemove == null || !claimMappingMcpToRemove.Any())
        {
            return;
        }

        foreach (var claimMapping in claimMappingMcpToRemove)
        {
            // A mapping is removed only when both claim type and SAML attribute match; entries
            // with no match are ignored, and only the first match is removed.
            var existingClaimMapping = wsFedClaimMapping.FirstOrDefault(cm => cm.OriginalClaimType == claimMapping.ClaimType && cm.NewClaimType == claimMapping.SamlAttributeName);
            if (existingClaimMapping != null)
            {
                wsFedClaimMapping.Remove(existingClaimMapping);
            }
        }
    }

    private string? GetTokenType(string bindingOption)
    {
        // Lowercases and strips spaces, so "SAML 2.0" becomes "saml2.0" and maps to the SAML 2.0
        // assertion URN.
        return bindingOption.ToLower().Replace(" ", "") switch
        {
            "default" => null,
            "saml1.1" => "urn:oasis:names:tc:SAML:1.0:assertion",
            "saml2.0" => "urn:oasis:names:tc:SAML:2.0:assertion",
            _ => bindingOption // unknown value, return as is which will cause validation error
        };
    }

    private string? GetAlgorithmType(string algorithmType)
    {
        // Only lowercases and does not strip spaces, so "RSA-SHA512" maps to its URI while "rsa
        // sha512" comes back unchanged and fails the caller's check.
        return algorithmType.ToLower() switch
        {
            "default" => null,
            "rsa-sha256" => "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256",
            "rsa-sha384" => "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384",
            "rsa-sha512" => "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512",
            _ => algorithmType // unknown value, return as is which will cause validation error
        };
    }
}
