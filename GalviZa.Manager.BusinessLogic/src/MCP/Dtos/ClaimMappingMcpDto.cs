/*
 * Pairs a local claim type with the SAML attribute name it maps to, with Description attributes
 * documenting each member.
 */
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Dtos;

[Description("Defines how OIDC local Claim Types are mapped to SAML or WsFed attributes.")]
public class ClaimMappingMcpDto
{
    [Description("Claim Type")]
    public string ClaimType { get; set; }
    [Description("SAML Attribute Name")]
    public string SamlAttributeName { get; set; }
}
