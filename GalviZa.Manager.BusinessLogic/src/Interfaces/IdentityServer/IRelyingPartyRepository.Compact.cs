/*
 * Persistence contract for WS-Federation relying parties, keyed by client id. It offers CRUD, a
 * count, batch lookup, and a lookup that also returns the extended client record.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;
using Cydetra.WsFederation.EntityFramework.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IRelyingPartyRepository
{
    Task<IdentityResult> Add(RelyingParty entity);
    Task<int> Count();
    /// <summary>
    /// Delete takes the entity itself rather than an id.
    /// </summary>
    Task<IdentityResult> Delete(RelyingParty entity);
    Task<IEnumerable<RelyingParty>> GetAll();
    Task<IdentityResult> Update(RelyingParty entity);
    Task<RelyingParty> GetByClientId(string clientId);
    Task<IEnumerable<RelyingParty>> GetClientsById(IEnumerable<string> clientIds);
    Task<GetRelyingPartyResult> GetByClientIdWithExtendedClient(string clientId);
  }
