/*
 * Returns one page of users with their claims, claim types, roles and role entities loaded. The
 * matching total comes back with it. When the query text is not blank, a standard search
 * expression built from the text and the advanced filters narrows the set. The state filter comes
 * next. The total is counted before any ordering. Sorting by user name is applied only up to the
 * size threshold, and then the page is read. The unit of work is disposed in a finally block, so
 * it is released even when a query throws.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.EntityFrameworkCore;
using Cydetra.CustomIdentity.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;
using Identity = global::GalviZa.Identity;

public class AllUserWithRolesAndClaimsQuery : UserQuery, IUserQuery
{
	private readonly IIdentityUnitOfWorkFactory uowFactory;

	private const int SortThreshold = 50000;

	public AllUserWithRolesAndClaimsQuery(IIdentityUnitOfWorkFactory uowFactory)
	{
		this.uowFactory = uowFactory ?? throw new ArgumentNullException(nameof(uowFactory));
	}

	public async Task<(IEnumerable<Identity.GalviZaUser> Users, int Count)> GetUsers(string query, UserState state, Pagination pagination, AdvancedFilters advancedFilters)
	{
		var result = (Users: (IEnumerable<Identity.GalviZaUser>)null, Count: 0);
		var uow = this.uowFactory.Create();

		try
		{
			var queryableUsers = uow.UserManager.Users;

			queryableUsers = queryableUsers
				.Include(x => x.Claims)
				.ThenInclude(x => x.ClaimTypeNav);

			queryableUsers = queryableUsers
				.Include(x => x.Roles)
				.ThenInclude(x => x.Role);

			// A null, empty or whitespace-only query such as "  " skips the search filter, and
			// every user is returned subject to the state filter.
			if (!string.IsNullOrWhiteSpace(query) == true)
			{
				var searchExpression = UserSearchExpressions.BuildStandardSearchExpression(query, advancedFilters);
				queryableUsers = queryableUsers.Where(searchExpression);
			}

			queryableUsers = TranslateUserState(queryableUsers, state);

			// Performance optimization: Get count with filters but without ordering
			var totalCount = await queryableUsers.CountAsync();
			result.Count = totalCount;

			// Only sort if the filtered result set is small enough for performance
			if (totalCount <= SortThreshold)
			{
				queryableUsers = queryableUsers.OrderBy(u => u.UserName);
			}

			queryableUsers = pagination.ApplyPagination(queryableUsers);

			var users = await queryableUsers.ToListAsync();

			result.Users = users;
			return result;
		}
		finally
		{
			// Runs on success and on exception alike.
			uow?.Dispose();
		}
	}
}
