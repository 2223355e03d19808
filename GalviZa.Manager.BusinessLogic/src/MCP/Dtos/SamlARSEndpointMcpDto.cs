/*
 * Describes SAML endpoints: a base type holds the location URL and priority index, and two
 * subclasses each add their own Binding string.
 */
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Dtos;

public class SamlArsEndpointMcpDto
{
    [Description("The URL location of the SAML endpoint.")]
    public string LocationUrl { get; set; }
    [Description("Indicates the priority of the SAML endpoint. Lower values indicate higher priority.")]
    public int? Index { get; set; }
}

/// <summary>
/// Adds Binding. RemoveSamlEndpointMcpDto declares an identical property separately, so the two
/// types have only the base members in common.
/// </summary>
public class SamlEndpointMcpDto : SamlArsEndpointMcpDto
{
    [Description("The binding type of the SAML endpoint. Options are: 'POST', 'Redirect' or 'Artifact'.")]
    public string Binding { get; set; }
}

public class RemoveSamlEndpointMcpDto : SamlArsEndpointMcpDto
{
    [Description("The binding type of the SAML endpoint. Options are: 'POST', 'Redirect' or 'Artifact'.")]
    public string Binding { get; set; }
}
