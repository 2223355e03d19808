/*
 * Role-based user lookup with search, state and paging; returns the users, the ids of the users in
 * the role, and a count.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Cydetra.CustomIdentity.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
    public interface IUserIsInRoleQuery
    {
        Task<(IEnumerable<GalviZaUser> Users, IEnumerable<string> UserIsInRoleIds, int Count)> GetUsers(string roleId, string searchTerm, UserState state, Pagination pagination);
    }
}
