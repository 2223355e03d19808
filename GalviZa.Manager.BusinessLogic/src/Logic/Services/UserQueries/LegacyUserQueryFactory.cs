/*
 * Maps each database provider name to a factory that builds user, user-role and user-is-in-role
 * query objects from an IIdentityUnitOfWorkFactory. The three tables override members of
 * UserQueryFactoryBase, which also receives the unit-of-work factory and configuration passed to
 * the constructor. Every table lists the same four providers, and within a table all of them map
 * to the same standard query class.
 */
using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
	public class LegacyUserQueryFactory : UserQueryFactoryBase
	{
		public LegacyUserQueryFactory(
			IIdentityUnitOfWorkFactory unitOfWorkFactory,
			IAdminUIConfiguration configuration) : base(unitOfWorkFactory, configuration)
		{
		}

		/// <summary>
		/// Each read builds a fresh dictionary with the default case-sensitive string keys, so a
		/// provider must match one of these names exactly to have an entry.
		/// </summary>
		protected override Dictionary<string, Func<IIdentityUnitOfWorkFactory, IUserQuery>> UserQueries { get => new Dictionary<string, Func<IIdentityUnitOfWorkFactory, IUserQuery>>()
		{
			{
				"Sqlite",
				(unitOfWorkFactory) => new StandardQueryTermUserQuery(unitOfWorkFactory)
			},
			{
				"MySql",
				(unitOfWorkFactory) => new StandardQueryTermUserQuery(unitOfWorkFactory)
			},
			{
				"PostgreSql",
				(unitOfWorkFactory) => new StandardQueryTermUserQuery(unitOfWorkFactory)
			},
			{
				"SqlServer",
				(unitOfWorkFactory) => new StandardQueryTermUserQuery(unitOfWorkFactory)
			}
		}; }

		/// <summary>
		/// Uses the same four provider keys as UserQueries, and each key yields a
		/// StandardQueryTermUserRoleQuery bound to the supplied unit-of-work factory.
		/// </summary>
		protected override Dictionary<string, Func<IIdentityUnitOfWorkFactory, IUserRoleQuery>> UserRoleQueries { get => new Dictionary<string, Func<IIdentityUnitOfWorkFactory, IUserRoleQuery>>()
		{
			{
				"Sqlite",
				(unitOfWorkFactory) => new StandardQueryTermUserRoleQuery(unitOfWorkFactory)
			},
			{
				"MySql",
				(unitOfWorkFactory) => new StandardQueryTermUserRoleQuery(unitOfWorkFactory)
			},
			{
				"PostgreSql",
				(unitOfWorkFactory) => new StandardQueryTermUserRoleQuery(unitOfWorkFactory)
			},
			{
				"SqlServer",
				(unitOfWorkFactory) => new StandardQueryTermUserRoleQuery(unitOfWorkFactory)
			}
		}; }

		protected override Dictionary<string, Func<IIdentityUnitOfWorkFactory, IUserIsInRoleQuery>> UserIsInRoleQueries
		{
			// Also rebuilt on every get, so changes made to a returned dictionary do not persist
			// to the next read.
			get => new Dictionary<string, Func<IIdentityUnitOfWorkFactory, IUserIsInRoleQuery>>()
		{
			{
				"Sqlite",
				(unitOfWorkFactory) => new StandardQueryUserIsInRole(unitOfWorkFactory)
			},
			{
				"MySql",
				(unitOfWorkFactory) => new StandardQueryUserIsInRole(unitOfWorkFactory)
			},
			{
				"PostgreSql",
				(unitOfWorkFactory) => new StandardQueryUserIsInRole(unitOfWorkFactory)
			},
			{
				"SqlServer",
				(unitOfWorkFactory) => new StandardQueryUserIsInRole(unitOfWorkFactory)
			}
		};
		}

	}
}
