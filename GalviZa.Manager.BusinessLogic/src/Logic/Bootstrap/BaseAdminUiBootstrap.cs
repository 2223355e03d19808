/*
 * Seeds an identity store for the admin UI. AddAdminUiAdministratorRole makes sure the admin UI
 * role exists and keeps the stored copy in identityEntityStore. AddBootstrapUserIfNoUsersAvailable
 * creates one user in an empty store and adds it to that role. Both methods read the role from
 * identityEntityStore.AdminUiRole, so the role step should run first; otherwise the user is linked
 * to the unsaved role object built from configuration. bootstrapConfiguration is never assigned in
 * this class and must be set before the user step runs.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Bootstrap;
using GalviZa.Manager.BusinessLogic.Entities.Identity;
using GalviZa.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.CustomIdentity.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap
{
    public class BaseAdminUiBootstrap
    {
        protected readonly IAdminUIConfiguration adminUiConfiguration;
        protected readonly ISSOUserStore userStore;
        protected readonly ISSORoleStore roleStore;
        protected readonly ILookupNormalizer normalizer;
        protected IdentityBootstrapEntityStore identityEntityStore;
        protected BootstrapConfiguration bootstrapConfiguration;

        public BaseAdminUiBootstrap(ISSOStoreFactory storeFactory, ILookupNormalizer normalizer, IAdminUIConfiguration adminUiConfiguration)
        {
            // The user and role stores are created once here and shared by both seeding methods.
            ArgumentNullException.ThrowIfNull(storeFactory, nameof(storeFactory));

            this.userStore = storeFactory.CreateUserStore();
            this.roleStore = storeFactory.CreateRoleStore();
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));

            this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));

            identityEntityStore = new IdentityBootstrapEntityStore(adminUiConfiguration);
        }

        protected async Task AddBootstrapUserIfNoUsersAvailable()
        {
            // Both conditions must hold. A store with even one user, or
            // PreventDefaultUserBootstrap set to true, skips seeding entirely.
            if (await userStore.GetUsersCount() == 0 && !bootstrapConfiguration.PreventDefaultUserBootstrap)
            {
                var bootstrapUser = new SSOUser
                {
                    Id = Guid.NewGuid().ToString(),
                    UserName = "info@admin-bootstrap.example",
                    Email = "info@admin-bootstrap.example",
                    FirstName = "Bootstrap",
                    LastName = "User",
                    SecurityStamp = Guid.NewGuid().ToString(),
                };
                // bool.ToString gives "True", so it is lowercased to store the claim value as
                // "true".
                bootstrapUser.Claims.Add(new SSOClaim("email_verified", true.ToString().ToLowerInvariant()));

                await userStore.CreateUserWithPassword(bootstrapUser, "Password123!");
                await roleStore.AddUsersToRole(identityEntityStore.AdminUiRole, new List<ISSOUser> { bootstrapUser });
            }
        }

        protected async Task AddAdminUiAdministratorRole()
        {
            // Looks the role up by its normalized name and loads only the ID, normalized name,
            // name and concurrency stamp; the first match is used.
            var roleSearch = new RoleSearchFilter(normalizer.NormalizeName(identityEntityStore.AdminUiRole.Name), new List<RoleOrderBy> { RoleOrderBy.NameAscending }, new List<RoleFields> { RoleFields.ID, RoleFields.NormalizedName, RoleFields.Name, RoleFields.ConcurrencyStamp });
            var existingRoles = await roleStore.Get(roleSearch);
            var existingRole = existingRoles.FirstOrDefault();
            if (existingRole == null)
            {
                await roleStore.CreateRole(identityEntityStore.AdminUiRole);
            }
            else
            {
                // Swapping in the stored role gives later calls its stored ID and concurrency
                // stamp instead of those of the object built from configuration.
                identityEntityStore.AdminUiRole = existingRole as SSORole;
            }   
        }
    }
    
}
