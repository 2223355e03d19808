using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
    /// <summary>
    /// The role searches for the other user states. The database holds a role search procedure only
    /// for active users (FindActiveByRoleWithCount), which GetUsers uses; the others refuse.
    /// </summary>
    public partial class StoredProcedureUserRoleQuery
    {
        /// <summary>
        /// The parameters go unused; each signature exists only to match the delegate type of the
        /// state map.
        /// </summary>
        private static Task<(IEnumerable<GalviZaUser>, int)> FindAllMatchingUsersByRole(IUserManager userManager, string roleId, string query, Pagination pagination) => NoProcedure("all");

        private static Task<(IEnumerable<GalviZaUser>, int)> FindBlockedMatchingUsersByRole(IUserManager userManager, string roleId, string query, Pagination pagination) => NoProcedure("blocked");

        private static Task<(IEnumerable<GalviZaUser>, int)> FindDeletedMatchingUsersByRole(IUserManager userManager, string roleId, string query, Pagination pagination) => NoProcedure("deleted");

        private static Task<(IEnumerable<GalviZaUser>, int)> FindActiveOrDeletedMatchingUsersByRole(IUserManager userManager, string roleId, string query, Pagination pagination) => NoProcedure("active or deleted");

        private static Task<(IEnumerable<GalviZaUser>, int)> FindActiveOrBlockedMatchingUsersByRole(IUserManager userManager, string roleId, string query, Pagination pagination) => NoProcedure("active or blocked");

        private static Task<(IEnumerable<GalviZaUser>, int)> FindDeletedOrBlockedMatchingUsersByRole(IUserManager userManager, string roleId, string query, Pagination pagination) => NoProcedure("deleted or blocked");

        /// <summary>
        /// Throws when called instead of returning a faulted task. Inside the async GetUsers the
        /// exception still ends up in that method's task, and the using block there disposes the
        /// unit of work.
        /// </summary>
        private static Task<(IEnumerable<GalviZaUser>, int)> NoProcedure(string state) =>
            throw new NotSupportedException($"No stored procedure searches {state} users by role");
    }
}
