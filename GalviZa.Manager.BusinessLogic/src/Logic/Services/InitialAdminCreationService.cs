/*
 * Creates the first administrator account and can remove the default administrator account.
 * CreateInitialAdmin adds a lowercase email_verified claim to the given user and creates that
 * user. It then hard-deletes any existing default administrator and finds or creates the
 * non-editable "AdminUI Administrator" role. Finally it adds the new user to that role.
 * DeleteDefaultUser deletes the default administrator and then sets PreventDefaultUserBootstrap in
 * the stored bootstrap configuration. The role store is created once from the factory in the
 * constructor and shared by every call.
 */
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Exceptions;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.CustomIdentity.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Bootstrap;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Mappers;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
	public class InitialAdminCreationService : IInitialAdminCreationService
	{
		private readonly Interfaces.Services.IUserService userService;
		private readonly IBootstrapConfigurationStore bootstrapConfigurationStore;
		private readonly ISSORoleStore roleStore;

		/// <summary>
		/// Each argument is checked for null, and the role store is taken from the factory before
		/// any method runs.
		/// </summary>
		public InitialAdminCreationService(Interfaces.Services.IUserService userService, IBootstrapConfigurationStore bootstrapConfigurationStore, ISSOStoreFactory storeFactory)
		{
			this.userService = userService ?? throw new ArgumentNullException(nameof(userService));
			this.bootstrapConfigurationStore = bootstrapConfigurationStore ?? throw new ArgumentNullException(nameof(bootstrapConfigurationStore));

			if (storeFactory is null) throw new ArgumentNullException(nameof(storeFactory));
			roleStore = storeFactory.CreateRoleStore();
		}

		public async Task<Entities.Services.User> CreateInitialAdmin(Entities.Services.User user, string password)
		{
			if (user == null)
			{
				throw new ArgumentNullException(nameof(user));
			}

			// A password that is empty or only whitespace is also rejected with
			// ArgumentNullException.
			if (string.IsNullOrWhiteSpace(password))
			{
				throw new ArgumentNullException(nameof(password));
			}

			// bool.ToString gives "True", so it is lowercased to store the claim value "true".
			user.Claims.Add(new Claim("email_verified", true.ToString().ToLowerInvariant()));

			// The new user is created before the default administrator is removed, so if Create
			// throws, the default administrator is left in place.
			var createdUser = await this.userService.Create(user, password, true);

			Entities.Services.User defaultUser = null;

			// Here a missing default administrator shows up as UserNotFoundException and is
			// swallowed. Any other exception from the lookup propagates.
			try
			{
				defaultUser = await this.userService.GetDefaultAdministrator();
			}
			catch (UserNotFoundException)
			{
				// Don't do anything, we expect this.
			}

			if (defaultUser != null)
			{
				await this.userService.HardDelete(defaultUser);
			}

			// The role is looked up by its display name, reading only the Name and Description
			// fields.
			var roles = await roleStore.Get(new RoleSearchFilter(
					"AdminUI Administrator",
					new List<RoleOrderBy>(),
					new List<RoleFields>() { RoleFields.Name, RoleFields.Description }
				)
			);

			// Create the administrator role if it does not exist yet
			ISSORole superAdminRole;
			if (!roles.Any())
			{
				superAdminRole = new SSORole()
				{
					Name = "AdminUI Administrator",
					Description = "Administrator for AdminUI",
					NonEditable = true
				};
				await this.roleStore.CreateRole(superAdminRole);
			}
			else
			{
				// If more than one role matches, the first one returned is used. Either way,
				// superAdminRole is the role the new user is then added to.
				superAdminRole = roles.FirstOrDefault();
			}


			// Add the created user to the admin role.
			await this.roleStore.AddUsersToRole(superAdminRole, new List<ISSOUser>() { createdUser.ToBaseSSOUser(new UpperInvariantLookupNormalizer()) });

			// The user returned by Create is returned as is, without reloading it after the role
			// assignment.
			return createdUser;
		}

		/// <summary>
		/// This method does not catch UserNotFoundException, so the bootstrap configuration is
		/// updated only if the lookup and deletion succeed.
		/// </summary>
		public async Task DeleteDefaultUser()
		{
			var defaultUser = await this.userService.GetDefaultAdministrator();

			if (defaultUser != null)
			{
				await this.userService.HardDelete(defaultUser);
			}

			await this.UpdateBootstrapConfiguration();
		}

		/// <summary>
		/// Reads the configuration, sets the flag and writes it back. DeleteDefaultUser discards
		/// the returned IdentityResult.
		/// </summary>
		private async Task<IdentityResult> UpdateBootstrapConfiguration()
		{
			var bootstrapConfiguration = await this.bootstrapConfigurationStore.GetBootstrapConfiguration();

			bootstrapConfiguration.PreventDefaultUserBootstrap = true;

			return await this.bootstrapConfigurationStore.UpdateBootstrapConfiguration(bootstrapConfiguration);
		}
	}
}
