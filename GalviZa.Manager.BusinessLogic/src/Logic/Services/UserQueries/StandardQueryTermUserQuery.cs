/*
 * Returns one page of users that match a search term and a user state, with the total count. The
 * search expression comes from the term and the advanced filters, and it is always applied,
 * whatever the term holds. Claims are included only on request. The ordering by user name is
 * always applied before counting and paging. The unit of work is released in a finally block.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.EntityFrameworkCore;
using Cydetra.CustomIdentity.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;
using Identity = global::GalviZa.Identity;

public class StandardQueryTermUserQuery : UserQuery, IUserQuery
{
	private readonly IIdentityUnitOfWorkFactory unitOfWorkFactory;

	public StandardQueryTermUserQuery(IIdentityUnitOfWorkFactory unitOfWorkFactory)
	{
		this.unitOfWorkFactory = unitOfWorkFactory ?? throw new ArgumentNullException(nameof(unitOfWorkFactory));
	}

	public async Task<(IEnumerable<Identity.GalviZaUser> Users, int Count)> GetUsers(string query, UserState state, Pagination pagination, AdvancedFilters advancedFilters)
	{
		var result = (Users: (IEnumerable<Identity.GalviZaUser>)null, Count: 0);
		var uow = this.unitOfWorkFactory.Create();

		try
		{
			var queryableUsers = uow.UserManager.Users;

			if (advancedFilters.IncludeClaims)
			{
				queryableUsers = queryableUsers.Include(x => x.Claims).ThenInclude(x => x.ClaimTypeNav);
			}

			// The term goes to the builder as given, with no blank check here, so the builder
			// decides what an empty or null term matches.
			var searchExpression = UserSearchExpressions.BuildStandardSearchExpression(query, advancedFilters);

			queryableUsers = queryableUsers.Where(searchExpression);
			queryableUsers = TranslateUserState(queryableUsers, state);
			queryableUsers = queryableUsers.OrderBy(u => u.UserName);

			// The total reflects all filtered users. Paging is added only afterwards.
			var totalCount = await queryableUsers.CountAsync();
			result.Count = totalCount;

			queryableUsers = pagination.ApplyPagination(queryableUsers);

			// Materialised before the finally block disposes the unit of work.
			var users = await queryableUsers.ToListAsync();

			result.Users = users;
			return result;
		}
		finally
		{
			uow?.Dispose();
		}
	}
}
