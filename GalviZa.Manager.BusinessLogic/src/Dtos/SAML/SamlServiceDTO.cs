/*
 * Describes a SAML service endpoint: its binding, its location, its index, and whether it is the
 * default.
 */
namespace GalviZa.Manager.BusinessLogic.Dtos.SAML;

public class SamlServiceDTO
{
    public string Binding { get; set; }
    public int Index { get; set; }
    public bool IsDefault { get; set; }
    public string Location { get; set; }
}
