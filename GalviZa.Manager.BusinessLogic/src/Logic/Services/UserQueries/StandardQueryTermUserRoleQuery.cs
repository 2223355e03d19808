/*
 * Returns one page of the users linked to a given role, optionally narrowed by a search term and
 * always by user state, together with the matching total. A term that contains a space uses the
 * full-name search expression. Any other term uses the standard search expression with no advanced
 * filters. Results are ordered by user name before the count and the page are taken. The unit of
 * work lives only for the duration of the call.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.EntityFrameworkCore;
using Cydetra.CustomIdentity.Models;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;
using Identity = global::GalviZa.Identity;

public class StandardQueryTermUserRoleQuery : UserQuery, IUserRoleQuery
{
	private readonly IIdentityUnitOfWorkFactory unitOfWorkFactory;

	public StandardQueryTermUserRoleQuery(IIdentityUnitOfWorkFactory unitOfWorkFactory)
	{
		this.unitOfWorkFactory = unitOfWorkFactory ?? throw new ArgumentNullException(nameof(unitOfWorkFactory));
	}

	public async Task<(IEnumerable<Identity.GalviZaUser> Users, int Count)> GetUsers(string roleId, string query, UserState state, Pagination pagination)
	{
		(IEnumerable<Identity.GalviZaUser> Users, int Count) result = (null, 0);
		using (var uow = this.unitOfWorkFactory.Create())
		{
			var queryableUsers = uow.UserManager.Users;

			// Keeps users who have at least one role link whose Role.Id equals roleId. With a null
			// roleId, no link compares equal, so the result is empty.
			queryableUsers = queryableUsers.Where<Identity.GalviZaUser>(x => x.Roles.Any(y => y.Role.Id == roleId));

			// The check uses IsNullOrEmpty, not IsNullOrWhiteSpace, so a term of " " still enters
			// here. It contains a space and takes the full-name branch.
			if (string.IsNullOrEmpty(query) == false)
			{
				// "Ann Lee" goes to the full-name search, while "ann" goes to the standard search.
				var searchExpression = query.Contains(" ")
					? UserSearchExpressions.BuildFullNameSearchExpression(query)
					: UserSearchExpressions.BuildStandardSearchExpression(query, null);

				queryableUsers = queryableUsers.Where(searchExpression);
			}

			queryableUsers = TranslateUserState(queryableUsers, state);
			// The sort is applied before paging, so page boundaries follow user-name order.
			queryableUsers = queryableUsers.OrderBy(u => u.UserName);

			var totalCount = await queryableUsers.CountAsync();
			result.Count = totalCount;

			queryableUsers = pagination.ApplyPagination(queryableUsers);

			var users = await queryableUsers.ToListAsync();

			result.Users = users;
			return result;
		}
	}
}
