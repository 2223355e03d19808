/*
 * Queries users by text, state, pagination and advanced filters, and returns users with a count.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Cydetra.CustomIdentity.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;

public interface IUserQuery
{
    Task<(IEnumerable<GalviZaUser> Users, int Count)> GetUsers(string query, UserState state, Pagination pagination, AdvancedFilters advancedFilters);
}
