using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

/// <summary>
/// Creates, finds, changes, clones and deletes clients; IClientServiceFactory hands out the form
/// for each client type (SAML and WS-Federation clients carry their own protocol records).
/// </summary>
public interface IClientService
{
    Task<IdentityResult> WizardCreate(NewGenericWizardClient client);
    Task<IdentityResult> Update(Client client);
    Task<IdentityResult> Delete(string clientId);
    Task<IdentityResult> Clone(string existingClientId, string clientId, string clientName, CloneClientOptions options);
    Task<Client> GetById(string id);
    Task<Client> GetByClientId(string clientId);
    Task<Client> GetByIdOrClientId(string id);
    Task<PagedResult<Client>> Get(Pagination pagination, string name = null);
}
