/*
 * Updates a client's SAML section asynchronously with a warnings list, and validates a binding
 * option string, returning a nullable string.
 */
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update;

namespace GalviZa.Manager.BusinessLogic.MCP.Services;

public interface ISamlMcpValidator
{
    Task UpdateSaml(Entities.Services.Client client, UpdateSamlMcpDto samlSection, List<string> warnings);
    string? ValidateBindingType(string bindingOption);
}
