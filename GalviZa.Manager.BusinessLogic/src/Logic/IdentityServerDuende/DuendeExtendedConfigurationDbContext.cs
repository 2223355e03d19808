using Duende.IdentityServer.EntityFramework.Options;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

/// <summary>
/// The console's own tables beside the identity server's configuration: what the console adds to
/// clients, API and identity resources, and its settings. The model is the one the
/// ExtendedConfiguration migrations create (tables ExtendedClients, ExtendedApiResources,
/// ExtendedIdentityResources, ConfigurationEntries). The store options are those of the identity server's tables that
/// the contexts built on this one add.
/// </summary>
public class DuendeExtendedConfigurationDbContext : DbContext
{
    /// <summary>
    /// Settings are keyed by Key alone, so there is one row per key, and adding an existing key
    /// fails on save.
    /// </summary>
    public DuendeExtendedConfigurationDbContext(DbContextOptions<DuendeExtendedConfigurationDbContext> options, ConfigurationStoreOptions storeOptions)
        : base(options)
    {
    }

    public DbSet<ExtendedClient> ExtendedClients { get; set; }

    public DbSet<ExtendedApiResource> ExtendedApiResources { get; set; }

    public DbSet<ExtendedIdentityResource> ExtendedIdentityResources { get; set; }

    public DbSet<ConfigurationEntry> ConfigurationEntries { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ConfigurationEntry>(entry =>
        {
            entry.ToTable("ConfigurationEntries");
            entry.HasKey(x => x.Key);
            entry.Property(x => x.Value).IsRequired(false);
        });

        modelBuilder.Entity<ExtendedClient>(client =>
        {
            client.ToTable("ExtendedClients");
            client.HasKey(x => x.Id);
            // ClientId and its normalized form are both unique, so two ids that differ only in a
            // way the normalizer folds away clash on the second index.
            client.Property(x => x.ClientId).IsRequired().HasMaxLength(200);
            client.Property(x => x.NormalizedClientId).IsRequired().HasMaxLength(200);
            // NormalizedClientName may be null yet has a unique index; how several null rows are
            // treated is up to the database provider.
            client.Property(x => x.NormalizedClientName).IsRequired(false).HasMaxLength(200);
            client.Property(x => x.Description).IsRequired(false);
            // These index names are the ones the migrations create; changing one changes the model
            // and needs a new migration.
            client.HasIndex(x => x.ClientId).IsUnique().HasDatabaseName("IdIndex");
            client.HasIndex(x => x.NormalizedClientId).IsUnique().HasDatabaseName("ClientIdIndex");
            client.HasIndex(x => x.NormalizedClientName).IsUnique().HasDatabaseName("ClientNameIndex");
        });

        modelBuilder.Entity<ExtendedApiResource>(resource =>
        {
            resource.ToTable("ExtendedApiResources");
            resource.HasKey(x => x.Id);
            resource.Property(x => x.ApiResourceName).IsRequired().HasMaxLength(200);
            resource.Property(x => x.NormalizedName).IsRequired().HasMaxLength(200);
            resource.HasIndex(x => x.ApiResourceName).IsUnique().HasDatabaseName("ApiNameIndex");
            resource.HasIndex(x => x.NormalizedName).IsUnique().HasDatabaseName("ApiResourceNameIndex");
        });

        modelBuilder.Entity<ExtendedIdentityResource>(resource =>
        {
            resource.ToTable("ExtendedIdentityResources");
            resource.HasKey(x => x.Id);
            resource.Property(x => x.IdentityResourceName).IsRequired().HasMaxLength(200);
            resource.Property(x => x.NormalizedName).IsRequired().HasMaxLength(200);
            resource.HasIndex(x => x.IdentityResourceName).IsUnique().HasDatabaseName("IdentityNameIndex");
            resource.HasIndex(x => x.NormalizedName).IsUnique().HasDatabaseName("IdentityResourceNameIndex");
        });
    }
}
