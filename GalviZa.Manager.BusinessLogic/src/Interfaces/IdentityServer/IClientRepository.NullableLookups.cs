/*
 * Declares client storage. Clients are created through Add or AddWithoutHashingSecrets, and
 * updates and deletes report an IdentityResult. It also offers a total Count, listing all clients
 * or those for a normalised term, a paged ClientsSearch that returns the total with the page, and
 * single lookups by id, client id, either, or normalised name, each typed to allow null.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Clients;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IClientRepository
{
    Task<IdentityResult> Add(Client entity);
    Task<IdentityResult> AddWithoutHashingSecrets(Client entity);

    Task<int> Count();

    Task<IdentityResult> Delete(string id);

    Task<IEnumerable<Client>> GetAll(string normalisedTerm);

    Task<IEnumerable<Client>> GetAll();

    Task<(int Total, IEnumerable<Client> Clients)> FindClients(ClientsSearch search);

    Task<Client?> GetByClientId(string clientId);

    Task<IEnumerable<Client>> GetClientsByIds(IEnumerable<string> clientIds);
    Task<Client?> GetByIdOrClientId(string id);

    Task<Client?> GetById(string id);

    Task<Client?> GetByNormalizedClientName(string normalizedClientName);

    Task<IdentityResult> Update(Client entity);
}
