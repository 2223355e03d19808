/*
 * Contract to fetch a WS-Federation relying party by client database id and to update one by
 * client id. Each returns a result object.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Interfaces
{
    public interface IRelyingPartyService
    {
        Task<GetRelyingPartyResult> FindByClientDbId(string id);

        Task<UpdateRelyingPartyResult> UpdateRelyingParty(string clientId, RelyingParty updatedRp);
    }
}
