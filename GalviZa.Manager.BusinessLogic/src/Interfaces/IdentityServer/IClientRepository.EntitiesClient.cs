/*
 * Persistence contract for clients. It offers two add paths, lookups by id, client id, either, or
 * normalized name, batch lookup by ids, a count, and paged search through ClientsSearch.
 */
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Logic.Services.Clients;
using Microsoft.AspNetCore.Identity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IClientRepository
{
    Task<IdentityResult> Add(Client entity);
    /// <summary>
    /// A second add path next to Add; its name states that secrets are stored without hashing.
    /// </summary>
    Task<IdentityResult> AddWithoutHashingSecrets(Client entity);
    Task<int> Count();
    Task<IdentityResult> Delete(string id);
    /// <summary>
    /// Overload of GetAll that takes a normalised search term.
    /// </summary>
    Task<IEnumerable<Client>> GetAll(string normalisedTerm);
    Task<IEnumerable<Client>> GetAll();
    Task<(int total, IEnumerable<Client> result)> FindClients(ClientsSearch search);
    Task<Client> GetByClientId(string clientId);
    Task<IEnumerable<Client>> GetClientsByIds(IEnumerable<string> clientIds);
    Task<Client> GetByIdOrClientId(string id);
    Task<Client> GetById(string id); 
    Task<Client> GetByNormalizedClientName(string normalizedClientName);
    Task<IdentityResult> Update(Client entity);
  }
