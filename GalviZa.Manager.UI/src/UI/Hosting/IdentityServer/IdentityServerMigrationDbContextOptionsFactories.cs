/*
 * Gathers the options factories used for migrations into one injectable object that satisfies the
 * IdentityServer-specific interface. Seven factories for the shared contexts go unchanged to the
 * MigrationDbContextOptionsFactories base constructor. The two IdentityServer4 factories are
 * null-checked and kept in get-only properties. Construction fails if either of those two is
 * missing.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using GalviZa.Manager.UI.Extensions;
using GalviZa.Shared.DbContexts;
using IdentityServer4.EntityFramework.DbContexts;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using CYDETRA.Audit.EF;
using Cydetra.Saml.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using Cydetra.WsFederation.EntityFramework.DbContexts;
using System;
using System.Data.Common;


namespace GalviZa.Manager.UI.Hosting.IdentityServer
{
    /// <summary>
    /// Inherits the shared factories from the base class and adds only the two IdentityServer4 ones
    /// the interface requires.
    /// </summary>
    public class IdentityServerMigrationDbContextOptionsFactories: MigrationDbContextOptionsFactories, IIdentityServerMigrationDbContextOptionsFactories
    {
		/// <summary>
		/// Each parameter has a distinct type argument, so a container can resolve every one by
		/// type. The first seven are passed to the base constructor in the same positional order.
		/// </summary>
		public IdentityServerMigrationDbContextOptionsFactories(IMigrationDbContextOptionsFactory<AuditDatabaseContext> auditMigrationDbContextOptionsFactory, 
																IMigrationDbContextOptionsFactory<GalviZaDbContext> ideMigrationDbContextOptionsFactory, 
																IMigrationDbContextOptionsFactory<IdentityServerExtendedConfigurationDbContext> idsExtendedConfigurationMigrationDbContextOptionsFactory,
																IMigrationDbContextOptionsFactory<SamlArtifactDbContext> samlArtifactMigrationDbContextOptionsFactory,
																IMigrationDbContextOptionsFactory<SamlConfigurationDbContext> samlConfigurationMigrationDbContextOptionsFactory,
																IMigrationDbContextOptionsFactory<WsFederationConfigurationDbContext> wsFedConfigurationmigrationDbContextOptionsFactory,
																IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext> dataProtectionKeyMigrationDbContextOptionsFactory,
			
																// IdentityServer4 contexts
																IMigrationDbContextOptionsFactory<ConfigurationDbContext> idsConfigurationMigrationDbContextOptionsFactory,
																IMigrationDbContextOptionsFactory<PersistedGrantDbContext> idsOperationalMigrationDbContextOptionsFactory) : 
																					base(	auditMigrationDbContextOptionsFactory, 
																							ideMigrationDbContextOptionsFactory, 
																							idsExtendedConfigurationMigrationDbContextOptionsFactory, 
																							samlArtifactMigrationDbContextOptionsFactory, 
																							samlConfigurationMigrationDbContextOptionsFactory, 
																							wsFedConfigurationmigrationDbContextOptionsFactory, 
																							dataProtectionKeyMigrationDbContextOptionsFactory)
		{
            // A null factory throws ArgumentNullException naming the parameter, so neither
            // property is null after construction. The base constructor has already run before
            // this check.
            this.IdsConfigurationMigrationDbContextOptionsFactory = idsConfigurationMigrationDbContextOptionsFactory ?? throw new System.ArgumentNullException(nameof(idsConfigurationMigrationDbContextOptionsFactory));
            this.IdsOperationalMigrationDbContextOptionsFactory = idsOperationalMigrationDbContextOptionsFactory ?? throw new System.ArgumentNullException(nameof(idsOperationalMigrationDbContextOptionsFactory));
        }

		/// <summary>
		/// Get-only auto-properties can be assigned only in the constructor, so the factories
		/// cannot be replaced after construction.
		/// </summary>
		public IMigrationDbContextOptionsFactory<ConfigurationDbContext> IdsConfigurationMigrationDbContextOptionsFactory {get;}
        public IMigrationDbContextOptionsFactory<PersistedGrantDbContext> IdsOperationalMigrationDbContextOptionsFactory {get;}
	}
}
