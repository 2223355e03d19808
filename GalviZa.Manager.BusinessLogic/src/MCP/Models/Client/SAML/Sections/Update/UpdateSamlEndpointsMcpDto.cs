/*
 * Carries a partial update of a SAML client's endpoints in three groups, ACS, SLO and ARS. Each
 * group has an optional new default and optional lists of entries to add and to remove. Every
 * member is nullable, so a caller can leave any of them unset. The Description attributes attach
 * the text that describes each member to whatever reads its metadata.
 */
using System.ComponentModel;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;

// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo
namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections.Update;

public class UpdateSamlEndpointsMcpDto
{
	[Description("New Default ACS (Assertion Consumer Service) Endpoint")]
	public string? NewDefaultAcsEndpoint { get; set; }
	
	[Description("ACS (Assertion Consumer Service) Endpoints to add")]
	public List<SamlEndpointMcpDto>? AddAcsEndpoints { get; set; }
	
	[Description("ACS (Assertion Consumer Service) Endpoints to remove")]
	public List<RemoveSamlEndpointMcpDto>? RemoveAcsEndpoints { get; set; }
	
	[Description("New Default SLO (Single Logout Service) Endpoint")]
	public string? NewDefaultSloEndpoint { get; set; }
	
	[Description("SLO (Single Logout Service) Endpoints to add")]
	public List<SamlEndpointMcpDto>? AddSloEndpoints { get; set; }
	
	[Description("SLO (Single Logout Service) Endpoints to remove")]
	public List<RemoveSamlEndpointMcpDto>? RemoveSloEndpoints { get; set; }
	
	[Description("New Default ARS (Assertion Resolution Service) Endpoint")]
	public string? NewDefaultArsEndpoint { get; set; }
	
	[Description("ARS (Assertion Resolution Service) Endpoints to add")]
	public List<SamlArsEndpointMcpDto>? AddArsEndpoints { get; set; }
	
	/// <summary>
	/// ARS removals are given as plain strings, while the ACS and SLO remove lists take
	/// RemoveSamlEndpointMcpDto entries.
	/// </summary>
	[Description("ARS (Assertion Resolution Service) Endpoints to remove")]
	public List<string>? RemoveArsEndpoints { get; set; }
}
