/*
 * Declares client storage. Add and AddWithoutHashingSecrets create clients, Update and Delete by
 * id report an IdentityResult, and Count totals the clients. It can list all clients or those for
 * a normalised term. FindClients returns an unnamed tuple of the total and the page. The
 * single-client lookups by id, client id, either, or normalised name are declared with
 * non-nullable Client return types.
 */
using GalviZa.Manager.BusinessLogic.Logic.Services.Clients;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IClientRepository
{
    Task<IdentityResult> Add(Entities.Services.Client entity);
    Task<IdentityResult> AddWithoutHashingSecrets(Entities.Services.Client entity);
    Task<int> Count();
    Task<IdentityResult> Delete(string id);
    Task<IEnumerable<Entities.Services.Client>> GetAll(string normalisedTerm);
    Task<IEnumerable<Entities.Services.Client>> GetAll();
    
    Task<(int, IEnumerable<Entities.Services.Client>)> FindClients(ClientsSearch search);
    
    
    Task<Entities.Services.Client> GetByClientId(string clientId);
    Task<IEnumerable<Entities.Services.Client>> GetClientsByIds(IEnumerable<string> clientIds);
    Task<Entities.Services.Client> GetByIdOrClientId(string id);
    Task<Entities.Services.Client> GetById(string id);
    
    Task<Entities.Services.Client> GetByNormalizedClientName(string normalizedClientName);
    
    Task<IdentityResult> Update(Entities.Services.Client entity);
}
