/*
 * Users of a role, filtered by search query, state and pagination, returned with a count.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Cydetra.CustomIdentity.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;

public interface IUserRoleQuery
{
    Task<(IEnumerable<GalviZaUser> Users, int Count)> GetUsers(string roleId, string query, UserState state, Pagination pagination);
}
