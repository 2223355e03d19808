/*
 * Answers a role-scoped user search by picking a query method from a table keyed on the requested
 * UserState and running it against the user manager of a newly created unit of work. The
 * constructor fills the table once. GetUsers turns the caller's page number into a zero-based one,
 * looks up the method for the state and awaits it. Each query method returns a tuple of the
 * matching users and an int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Identity;
using Cydetra.CustomIdentity.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
    public partial class StoredProcedureUserRoleQuery : IUserRoleQuery
    {
        /// <summary>
        /// Maps each combination of the three state flags to the method that runs the search for
        /// it. Lookups go through UserState's own equality.
        /// </summary>
        private readonly Dictionary<UserState, Func<IUserManager, string, string, Pagination, Task<(IEnumerable<GalviZaUser>, int)>>> userStateToQueryMap;
        private readonly IIdentityUnitOfWorkFactory unitOfWorkFactory;

        public StoredProcedureUserRoleQuery(IIdentityUnitOfWorkFactory unitOfWorkFactory)
        {
            // Both "all flags set" and "no flag set" map to the same unfiltered search. The eight
            // entries cover each on/off combination of the three flags.
            userStateToQueryMap = new Dictionary<UserState, Func<IUserManager, string, string, Pagination, Task<(IEnumerable<GalviZaUser>, int)>>>
            {
                { new UserState(true, true, true), FindAllMatchingUsersByRole },
                { new UserState(), FindAllMatchingUsersByRole },
                { new UserState(active: true), FindActiveUsersByRole },
                { new UserState(blocked: true), FindBlockedMatchingUsersByRole },
                { new UserState(deleted: true), FindDeletedMatchingUsersByRole },
                { new UserState(active: true, deleted: true), FindActiveOrDeletedMatchingUsersByRole },
                { new UserState(active: true, blocked: true), FindActiveOrBlockedMatchingUsersByRole },
                { new UserState(blocked: true, deleted: true), FindDeletedOrBlockedMatchingUsersByRole }
            };
            // The table is built before this check, but a null factory still makes construction
            // fail.
            this.unitOfWorkFactory = unitOfWorkFactory ?? throw new ArgumentNullException(nameof(unitOfWorkFactory));
        }

        public async Task<(IEnumerable<GalviZaUser>, int)> GetUsers(string roleId, string query, UserState state, Pagination pagination)
        {
            // The await sits inside the using block, so the unit of work is disposed only after
            // the query has completed.
            using (var uow = unitOfWorkFactory.Create())
            {
                // Converts to a zero-based page: Page 1 becomes 0 and Page 3 becomes 2. Page 0 is
                // kept at 0 rather than becoming -1.
                var pgn = new Pagination(pagination.Page == 0 ? 0 : pagination.Page - 1, pagination.PageSize);
                // A state with no entry in the table makes the Dictionary indexer throw
                // KeyNotFoundException.
                return await userStateToQueryMap[state](uow.UserManager, roleId, query, pgn);
            }
        }

        /// <summary>
        /// The page passed in is already zero-based, because GetUsers converted it.
        /// </summary>
        private static Task<(IEnumerable<GalviZaUser>, int)> FindActiveUsersByRole(IUserManager userManager, string roleId, string query, Pagination pagination)
        {
            return userManager.FindMatchingUsersInRole(new UserSearchRoleStoredProcedure(roleId, query, pagination.Page, pagination.PageSize));
        }
    }
}
