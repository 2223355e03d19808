/*
 * Asynchronous checks of whether a user, identified by their claims, may modify a given claim or a
 * named role.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.Api.Policy
{
    public interface IPolicyService
    {
        Task<bool> CanUserModifyClaim(IEnumerable<Claim> userClaims, ClaimDto claimToModify);

        Task<bool> CanUserModifyRole(IEnumerable<Claim> userClaims, string roleName);
    }
}
