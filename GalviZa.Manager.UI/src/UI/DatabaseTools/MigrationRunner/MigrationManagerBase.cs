/*
 * Chooses the DbContexts for a migration type by the configured database provider. GetDbContext
 * starts a fresh collection, matches the provider name against four supported names and calls the
 * matching abstract Populate method. A subclass implements that method by adding contexts to
 * Collection. The collection is returned once the method finishes, and an unmatched provider
 * throws a plain Exception naming it.
 */
using System;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using GalviZa.Manager.Hosting;
using GalviZa.Manager.UI.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner
{
    public abstract class MigrationManagerBase : IProvideMigrationDbContexts
    {
        /// <summary>
        /// Assigned at the start of every GetDbContext call before any Populate method runs; the
        /// null-forgiving initializer only silences the nullable warning until then.
        /// </summary>
        protected MigrationContextCollection Collection = null!;
        private readonly IAdminUIConfiguration adminUIConfiguration;

        protected abstract void PopulateSqlServerDbContext(MigrationType schemaType);
        protected abstract void PopulateSqliteDbContext(MigrationType schemaType);
        protected abstract void PopulateMySqlDbContext(MigrationType schemaType);
        protected abstract void PopulatePostgreSqlDbContext(MigrationType schemaType);
        
        public MigrationManagerBase(IAdminUIConfiguration adminUIConfiguration)
        {
            this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));
        }
        
        public MigrationContextCollection GetDbContext(MigrationType schemaType)
        {
            Collection = new MigrationContextCollection();
            var dbProvider = adminUIConfiguration.TryGetDbProvider();
            
            // Matching ignores case, so "sqlserver" or "SQLSERVER" also selects SQL Server.
            if (string.Equals(dbProvider, "SqlServer", StringComparison.OrdinalIgnoreCase))
            {
                PopulateSqlServerDbContext(schemaType);
                return Collection;
            }

            if (string.Equals(dbProvider, "Sqlite", StringComparison.OrdinalIgnoreCase))
            {
                PopulateSqliteDbContext(schemaType);
                return Collection;
            }

            if (string.Equals(dbProvider, "MySql", StringComparison.OrdinalIgnoreCase))
            {
                PopulateMySqlDbContext(schemaType);
                return Collection;
            }

            if (string.Equals(dbProvider, "PostgreSql", StringComparison.OrdinalIgnoreCase))
            {
                PopulatePostgreSqlDbContext(schemaType);
                return Collection;
            }

            throw new Exception("Unsupported DbProvider: " + dbProvider);
        }
    }
}
