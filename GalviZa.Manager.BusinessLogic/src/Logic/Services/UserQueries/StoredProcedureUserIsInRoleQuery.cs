/*
 * Runs a paged user search against one role. It checks the arguments, picks a query delegate for
 * the requested user state, and runs that delegate against the user manager of a new identity unit
 * of work. The result is split into full user objects plus the ids of users already in the role.
 * The page number is shifted from one-based to zero-based before the stored procedure call, and
 * the total count is returned unchanged next to the page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Cydetra.CustomIdentity.Models;
using GalviZa.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
    public class StoredProcedureUserIsInRoleQuery : UserQuery, IUserIsInRoleQuery
    {
        private readonly IIdentityUnitOfWorkFactory unitOfWorkFactory;

        /// <summary>
        /// Lookup depends on UserState equality. Only the active state has an entry, so GetUsers
        /// rejects any other state with an ArgumentException.
        /// </summary>
        private readonly Dictionary<UserState,
                Func<IUserManager, string, string, Pagination, UserState, Task<(IEnumerable<LightweightUserIsInRole>, int)>>>
            userStateToQueryMap =
                new Dictionary<UserState,
                    Func<IUserManager, string, string, Pagination, UserState, Task<(IEnumerable<LightweightUserIsInRole>, int)>>>
                {
                    [new UserState(active: true)] = FindActiveMatchingUsers
                };

        private static Task<(IEnumerable<LightweightUserIsInRole>, int)> FindActiveMatchingUsers(
            IUserManager userManager, string roleId, string searchTerm, Pagination pagination, UserState userState)
        {
            return userManager.GetUsersIsInRoleByStoredProc(roleId, searchTerm, userState, pagination);
        }

        public StoredProcedureUserIsInRoleQuery(IIdentityUnitOfWorkFactory unitOfWorkFactory)
        {
            this.unitOfWorkFactory = unitOfWorkFactory ?? throw new ArgumentNullException(nameof(unitOfWorkFactory));
        }

        public async Task<(IEnumerable<GalviZaUser> Users, IEnumerable<string> UserIsInRoleIds, int Count)> GetUsers(string roleId, string searchTerm, 
            UserState state, Pagination pagination)
        {
            // An empty roleId is rejected here as well as a null one.
            if (string.IsNullOrEmpty(roleId)) throw new ArgumentNullException(nameof(roleId));
            if (state is null) throw new ArgumentNullException(nameof(state));
            if (pagination is null) throw new ArgumentNullException(nameof(pagination));

            if (!userStateToQueryMap.TryGetValue(state, out var method))
            {
                throw new ArgumentException("No method is available for the provided user state");
            }

            using (var uow = this.unitOfWorkFactory.Create())
            {
                // Converts a one-based page to zero-based, so page 3 becomes 2 and both 0 and 1
                // map to 0; the page size is passed through as given.
                var pagination2 = new Pagination(pagination.Page == 0 ? 0 : pagination.Page - 1,
                    pagination.PageSize);
                var usersTuple = await method(uow.UserManager, roleId, searchTerm, pagination2, state);

                var (users, total) = usersTuple;

                // The list is built inside the using block, so the stored procedure result is
                // enumerated only once. The deferred projections below then read this in-memory
                // list even after the unit of work is disposed.
                var foundUsers = users.ToList();
                
                // Count is the total reported by the procedure, not the number of rows on this
                // page. Only rows whose IsInRole is true contribute ids.
                return (
                    foundUsers.Select(user => user.ToGalviZaUser()),
                    foundUsers.Where(user => user.IsInRole).Select(user => user.Id),
                    total);
            }
        }
    }
}
