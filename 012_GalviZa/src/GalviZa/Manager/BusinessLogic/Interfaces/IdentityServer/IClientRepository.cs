using GalviZa.Manager.BusinessLogic.Logic.Services.Clients;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IClientRepository
{
    Task<IdentityResult> Add(Entities.Client entity);
    /// <summary>
    /// Kept separate from Add so the caller decides whether client secrets are hashed when they are
    /// written.
    /// </summary>
    Task<IdentityResult> AddWithoutHashingSecrets(Entities.Client entity);
    Task<int> Count();
    Task<IdentityResult> Delete(string id);
    /// <summary>
    /// The term passed here is expected to be already normalised, as is the name passed to
    /// GetByNormalizedClientName.
    /// </summary>
    Task<IEnumerable<Entities.Client>> GetAll(string normalisedTerm);
    Task<IEnumerable<Entities.Client>> GetAll();
    
    Task<(int, IEnumerable<Entities.Client>)> FindClients(ClientsSearch search);
    
    
    Task<Entities.Client> GetByClientId(string clientId);
    Task<IEnumerable<Entities.Client>> GetClientsByIds(IEnumerable<string> clientIds);
    /// <summary>
    /// Accepts either the record id or the client id.
    /// </summary>
    Task<Entities.Client> GetByIdOrClientId(string id);
    Task<Entities.Client> GetById(string id);
    
    Task<Entities.Client> GetByNormalizedClientName(string normalizedClientName);
    
    Task<IdentityResult> Update(Entities.Client entity);
}
