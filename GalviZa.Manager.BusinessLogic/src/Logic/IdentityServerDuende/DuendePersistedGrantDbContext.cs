/*
 * Operational-store context for Duende IdentityServer persisted grants, which holds the
 * OperationalStoreOptions itself because the base constructor receives only the DbContext options.
 */
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Extensions;
using Duende.IdentityServer.EntityFramework.Options;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendePersistedGrantDbContext: PersistedGrantDbContext
{
    private readonly OperationalStoreOptions storeOptions;
    
    public DuendePersistedGrantDbContext(DbContextOptions<PersistedGrantDbContext> options, OperationalStoreOptions storeOptions) : base(options)
    {
        this.storeOptions = storeOptions ?? throw new ArgumentNullException(nameof(storeOptions));
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Applies the persisted-grant mappings with those options, and the base OnModelCreating is
        // not called.
        modelBuilder.ConfigurePersistedGrantContext(storeOptions);
    }
}
