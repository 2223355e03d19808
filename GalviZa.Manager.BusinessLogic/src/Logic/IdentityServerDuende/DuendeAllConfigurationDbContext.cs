/*
 * Builds one Entity Framework context over Duende IdentityServer clients and resources, plus
 * service provider, relying party and Cydetra identity provider entities, by adding DbSets and
 * mappings on top of DuendeExtendedConfigurationDbContext. The constructor keeps the store options
 * so that OnModelCreating can later pass them to the Duende mapping helpers.
 */
using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.EntityFramework.Extensions;
using Duende.IdentityServer.EntityFramework.Options;
using GalviZa.Manager.BusinessLogic.Entities.CydetraIdentityProvider;
using Microsoft.EntityFrameworkCore;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Extensions;
using Cydetra.WsFederation.EntityFramework.Entities;
using Cydetra.WsFederation.EntityFramework.Extensions;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeAllConfigurationDbContext: DuendeExtendedConfigurationDbContext
{
    private readonly ConfigurationStoreOptions storeOptions;
    
    public DuendeAllConfigurationDbContext(DbContextOptions<DuendeExtendedConfigurationDbContext> options, ConfigurationStoreOptions storeOptions) : base(options, storeOptions)
    {
        // A null storeOptions is rejected at construction rather than later, when the model is
        // first built and the mapping helpers read it.
        this.storeOptions = storeOptions ?? throw new ArgumentNullException(nameof(storeOptions));
    }
    
    public DbSet<Client> Clients { get; set; }
    
    public DbSet<IdentityResource> IdentityResources { get; set; }
    
    public DbSet<ApiResource> ApiResources { get; set; }
    
    public DbSet<ApiScope> ApiScopes { get; set; }
    
    public DbSet<ApiResourceScope> ApiResourceScopes { get; set; }
    
    public DbSet<IdentityProvider> IdentityProviders { get; set; }
    
    public DbSet<ServiceProvider> ServiceProviders { get; set; }
    
    public DbSet<RelyingParty> RelyingParties { get; set; }
    
    public DbSet<CydetraIdentityProviderEntity> Schemes { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Only the Duende client and resource mappings take storeOptions, which carries their
        // table settings, and the next three helpers take no options. The base model setup runs
        // last, after all five mappings.
        modelBuilder.ConfigureClientContext(storeOptions);
        modelBuilder.ConfigureResourcesContext(storeOptions);
        modelBuilder.ConfigureRelyingPartyContext();
        modelBuilder.ConfigureServiceProviderContext();
        modelBuilder.ConfigureCydetraIdentityProviderContext();
        base.OnModelCreating(modelBuilder);
    }
}
