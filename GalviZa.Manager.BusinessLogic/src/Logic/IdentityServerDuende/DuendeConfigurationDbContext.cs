/*
 * Configuration context for Duende IdentityServer that keeps its own ConfigurationStoreOptions,
 * because the base constructor receives only the DbContext options, and uses them to map clients,
 * resources and identity providers.
 */
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Extensions;
using Duende.IdentityServer.EntityFramework.Options;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeConfigurationDbContext : ConfigurationDbContext
{
    private readonly ConfigurationStoreOptions storeOptions;
    
    public DuendeConfigurationDbContext(DbContextOptions<ConfigurationDbContext> options, ConfigurationStoreOptions storeOptions) : base(options)
    {
        this.storeOptions = storeOptions ?? throw new ArgumentNullException(nameof(storeOptions));
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base OnModelCreating is not invoked, so these three calls do all of the mapping
        // here.
        modelBuilder.ConfigureClientContext(storeOptions);
        modelBuilder.ConfigureResourcesContext(storeOptions);
        modelBuilder.ConfigureIdentityProviderContext(storeOptions);
    }
}
