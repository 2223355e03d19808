/*
 * Extends client creation data with SAML endpoints for assertion consumer, single logout and
 * artifact resolution services, each with an optional URL, a binding type and an index.
 */
namespace GalviZa.Manager.Models.SAML;

public class SamlCreateClientDto : CreateClientDto
{
    public string? ACSEndpoint { get; set; }
    public string ACSBindingType { get; set; } = null!;
    public int ACSEndpointIndex { get; set; }
    public string? SLOEndpoint { get; set; }
    public string? SLOBindingType { get; set; }
    public int SLOEndpointIndex { get; set; }
    public string? ARSEndpoint { get; set; }
    public string? ARSBindingType { get; set; }
    public int ARSEndpointIndex { get; set; }
}
