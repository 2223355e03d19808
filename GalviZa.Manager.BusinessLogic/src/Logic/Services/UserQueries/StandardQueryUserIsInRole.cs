/*
 * Returns one page of users matching a search term and a user state, together with the ids of
 * every user linked to a given role. The page itself is not limited to the role, so each returned
 * user can be checked against the id list. The arguments are validated first. The role's
 * membership is read, then the user query is built, ordered, counted and paged, all on one unit of
 * work that a finally block disposes. The search term is upper-cased with the invariant culture
 * before it reaches the search expressions.
 */
using System;
using System.Linq.Expressions;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Cydetra.CustomIdentity.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;
using Identity = global::GalviZa.Identity;

public class StandardQueryUserIsInRole : UserQuery, IUserIsInRoleQuery
{
	private readonly IIdentityUnitOfWorkFactory unitOfWorkFactory;
	/// <summary>
	/// UpperInvariantLookupNormalizer turns "ann lee" into "ANN LEE", so the search expressions
	/// receive an upper-case term.
	/// </summary>
	private readonly UpperInvariantLookupNormalizer normalizer;

	public StandardQueryUserIsInRole(IIdentityUnitOfWorkFactory unitOfWorkFactory)
	{
		this.unitOfWorkFactory = unitOfWorkFactory ?? throw new ArgumentNullException(nameof(unitOfWorkFactory));
		this.normalizer = new UpperInvariantLookupNormalizer();
	}

	public async Task<(IEnumerable<Identity.GalviZaUser> Users, IEnumerable<string> UserIsInRoleIds, int Count)> GetUsers(string roleId, string searchTerm, UserState state, Pagination pagination)
	{
		(IEnumerable<Identity.GalviZaUser> Users, IEnumerable<string> UserIsInRoleIds, int Count) result = (null, null, 0);

		// An empty roleId is rejected just like a null one.
		if (String.IsNullOrEmpty(roleId))
		{
			throw new ArgumentNullException(nameof(roleId));
		}
		if (state == null)
		{
			throw new ArgumentNullException(nameof(state));
		}
		if (pagination == null)
		{
			throw new ArgumentNullException(nameof(pagination));
		}

		var uow = this.unitOfWorkFactory.Create();

		try
		{
			// Runs before the user query. An unknown role therefore throws before any user rows
			// are read.
			var userIds = await this.GetUsersInRole(uow, roleId);
			result.UserIsInRoleIds = userIds;

			var queryableUsers = this.BuildUsersQuery(uow, searchTerm, state);

			// The sort comes before paging, so every page follows user-name order.
			queryableUsers = queryableUsers.OrderBy<Identity.GalviZaUser, string>(u => u.UserName);

			var count = await queryableUsers.CountAsync();
			result.Count = count;

			queryableUsers = pagination.ApplyPagination(queryableUsers);

			var users = await queryableUsers.ToListAsync();
			result.Users = users;

			return result;
		}
		finally
		{
			uow?.Dispose();
		}
	}

	/// <summary>
	/// Loads the role with its Users links and projects the links to user ids. No matching role
	/// raises an ArgumentException.
	/// </summary>
	private async Task<IEnumerable<string>> GetUsersInRole(IIdentityUnitOfWork uow, string roleId)
	{
		var role = await uow.RoleManager
			.Roles
			.Include(r => r.Users)
			.FirstOrDefaultAsync(r => r.Id == roleId);
		if (role == null)
		{
			throw new ArgumentException(nameof(roleId));
		}

		// Projects over the links already loaded by Include.
		var userIds = role.Users.Select(u => u.UserId);

		return userIds;
	}

	/// <summary>
	/// A null or empty term leaves only the state filter. Any other term adds a search filter.
	/// </summary>
	private IQueryable<Identity.GalviZaUser> BuildUsersQuery(IIdentityUnitOfWork uow, string searchTerm, UserState state)
	{
		var queryableUsers = uow.UserManager.Users;

		if (string.IsNullOrEmpty(searchTerm) == false)
		{
			var normalizedSearchTerm = this.normalizer.NormalizeName(searchTerm);

			if (string.IsNullOrEmpty(searchTerm) == false)
			{
				// The space test is made on the original term, and the normalized term is what is
				// passed on. A term of "ann lee" therefore becomes a full-name search for "ANN
				// LEE".
				var searchExpression = searchTerm.Contains(" ")
					? UserSearchExpressions.BuildFullNameSearchExpression(normalizedSearchTerm)
					: UserSearchExpressions.BuildStandardSearchExpression(normalizedSearchTerm, null);

				queryableUsers = queryableUsers.Where(searchExpression);
			}
		}

		queryableUsers = TranslateUserState(queryableUsers, state);
		return queryableUsers;
	}
}
