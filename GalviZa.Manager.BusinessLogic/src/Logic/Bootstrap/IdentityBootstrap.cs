using GalviZa.Manager.BusinessLogic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Bootstrap;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap
{
    /// <summary>
    /// The identity store's part of the first-run setup: the console's administrator role, and the
    /// bootstrap user while the store holds no users, as the configuration that GetConfig reads
    /// allows.
    /// </summary>
    public class IdentityBootstrap : BaseAdminUiBootstrap, IIdentityBootstrap
    {
        public IdentityBootstrap(ISSOStoreFactory storeFactory, ILookupNormalizer normalizer, IAdminUIConfiguration adminUiConfiguration)
            : base(storeFactory, normalizer, adminUiConfiguration)
        {
        }

        /// <summary>
        /// Without a configuration source, the default settings apply.
        /// </summary>
        public Func<BootstrapConfiguration> GetConfig { get; set; } = () => new BootstrapConfiguration();

        public async Task Initialize()
        {
            bootstrapConfiguration = GetConfig();

            // The role first, so the bootstrap user is added to the stored role.
            await AddAdminUiAdministratorRole();
            await AddBootstrapUserIfNoUsersAvailable();
        }
    }
}
