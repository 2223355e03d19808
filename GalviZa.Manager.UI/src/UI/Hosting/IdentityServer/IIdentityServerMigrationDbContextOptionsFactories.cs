/*
 * Adds two options factories to the migration contract, one for the IdentityServer4 configuration
 * context and one for its persisted-grant context, both exposed as read-only properties.
 */
using GalviZa.Manager.UI.Extensions;
using GalviZa.Shared.DbContexts;
using IdentityServer4.EntityFramework.DbContexts;
using CYDETRA.Audit.EF;
using Cydetra.Saml.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using Cydetra.WsFederation.EntityFramework.DbContexts;

namespace GalviZa.Manager.UI.Hosting.IdentityServer
{

    public interface IIdentityServerMigrationDbContextOptionsFactories : IMigrationDbContextOptionsFactories
    {
		IMigrationDbContextOptionsFactory<ConfigurationDbContext> IdsConfigurationMigrationDbContextOptionsFactory {get;}
        /// <summary>
        /// Named Operational, but its type argument ties it to PersistedGrantDbContext, not to the
        /// configuration context above.
        /// </summary>
        IMigrationDbContextOptionsFactory<PersistedGrantDbContext> IdsOperationalMigrationDbContextOptionsFactory {get;}
	}
}
