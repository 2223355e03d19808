/*
 * One SAML endpoint: binding, location, a default flag and a read-only index.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml
{
    public interface ISamlService
    {
        string Binding { get; set; }
        string Location { get; set; }
        bool IsDefault { get; set; }
        int Index { get; }
    }
}
