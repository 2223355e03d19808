/*
 * Returns one page of users filtered only by user state, together with the total number of users
 * that match. A unit of work is opened for the call, and the count query and the page query both
 * run on it. Claims are loaded only when asked for. Sorting by user name happens only when the
 * matching set is small enough. The page is materialised before the unit of work is disposed.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.EntityFrameworkCore;
using Cydetra.CustomIdentity.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;
using Identity = global::GalviZa.Identity;

public class AllUserQuery : UserQuery, IUserQuery
{
	private readonly IIdentityUnitOfWorkFactory uowFactory;

	/// <summary>
	/// With 50000 matches the result is sorted. With 50001 the page is taken without an ORDER BY.
	/// </summary>
	private const int SortThreshold = 50000;

	public AllUserQuery(IIdentityUnitOfWorkFactory uowFactory)
	{
		this.uowFactory = uowFactory ?? throw new ArgumentNullException(nameof(uowFactory));
	}

	public async Task<(IEnumerable<Identity.GalviZaUser> Users, int Count)> GetUsers(string query, UserState state, Pagination pagination, AdvancedFilters advancedFilters)
	{
		(IEnumerable<Identity.GalviZaUser> Users, int Count) result = (null, 0);
		using (var uow = this.uowFactory.Create())
		{
			var queryableUsers = uow.UserManager.Users;

			if (advancedFilters.IncludeClaims)
			{
				// Loads each claim's ClaimTypeNav together with the claims.
				queryableUsers = queryableUsers.Include(x => x.Claims).ThenInclude(x => x.ClaimTypeNav);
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

			// The list must be built inside the using block, because the query cannot run once the
			// unit of work is disposed.
			var users = await queryableUsers.ToListAsync();

			result.Users = users;
			return result;
		}
	}
}
