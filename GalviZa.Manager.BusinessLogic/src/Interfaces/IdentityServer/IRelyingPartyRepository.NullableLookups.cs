/*
 * Declares relying party storage keyed by client id. Add, update and delete take the entity and
 * report an IdentityResult, and Count totals the parties. GetByClientId may yield null, and
 * GetByClientIdWithExtendedClient returns a GetRelyingPartyResult.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IRelyingPartyRepository
{
    Task<IdentityResult> Add(RelyingParty entity);

    Task<int> Count();

    Task<IdentityResult> Delete(RelyingParty entity);

    Task<IEnumerable<RelyingParty>> GetAll();

    Task<IdentityResult> Update(RelyingParty entity);

    Task<RelyingParty?> GetByClientId(string clientId);

    Task<IEnumerable<RelyingParty>> GetClientsById(IEnumerable<string> clientIds);

    Task<GetRelyingPartyResult> GetByClientIdWithExtendedClient(string clientId);
}
