/*
 * Storage for WS-Federation relying parties. Unlike Add and Update, Delete takes the entity itself
 * rather than a key. Lookups go by a single client id or a batch of ids.
 * GetByClientIdWithExtendedClient returns a result wrapper.
 */
using Microsoft.AspNetCore.Identity;
using Cydetra.WsFederation.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IRelyingPartyRepository
{

    Task<IdentityResult> Add(RelyingParty entity);
    Task<int> Count();
    Task<IdentityResult> Delete(RelyingParty entity);
    Task<IEnumerable<RelyingParty>> GetAll();
     
    Task<IdentityResult> Update(RelyingParty entity);
    Task<RelyingParty> GetByClientId(string clientId);
    
    Task<IEnumerable<RelyingParty>> GetClientsById(IEnumerable<string> clientIds);


    Task<GetRelyingPartyResult> GetByClientIdWithExtendedClient(string clientId);
}
