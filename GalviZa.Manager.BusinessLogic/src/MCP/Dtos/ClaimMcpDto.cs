/*
 * Carries one claim as a plain pair of type and value strings.
 */
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Dtos;

public class ClaimMcpDto
{
    [Description("The claim type")]
    public string Type { get; set; }
    [Description("The claim value")]
    public string Value { get; set; }
}
