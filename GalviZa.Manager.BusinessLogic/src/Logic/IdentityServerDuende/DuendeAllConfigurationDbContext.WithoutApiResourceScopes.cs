using System;
using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.EntityFramework.Extensions;
using Duende.IdentityServer.EntityFramework.Options;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.CydetraIdentityProvider;
using Microsoft.EntityFrameworkCore;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Extensions;
using Cydetra.WsFederation.EntityFramework.Entities;
using Cydetra.WsFederation.EntityFramework.Extensions;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

/// <summary>
/// Extends the configuration model with the Duende client and resource stores and the SAML,
/// WS-Federation and Cydetra identity provider entities, so one context reaches them all.
/// </summary>
public class DuendeAllConfigurationDbContext : DuendeExtendedConfigurationDbContext
{
	private readonly ConfigurationStoreOptions storeOptions;

    public DuendeAllConfigurationDbContext(
        DbContextOptions<DuendeExtendedConfigurationDbContext> options,
        ConfigurationStoreOptions storeOptions) : base(options, storeOptions)
    {
        // Kept because OnModelCreating passes these options to the Duende store mapping calls.
        this.storeOptions = storeOptions ?? throw new ArgumentNullException(nameof(storeOptions));
    }
        
    public DbSet<Client> Clients { get; set; }
    public DbSet<IdentityResource> IdentityResources { get; set; }
    public DbSet<ApiResource> ApiResources { get; set; }
    public DbSet<ApiScope> ApiScopes { get; set; }
    
    public DbSet<global::Duende.IdentityServer.EntityFramework.Entities.IdentityProvider> IdentityProviders { get; set; }
    public DbSet<ServiceProvider> ServiceProviders { get; set; }
    public DbSet<RelyingParty> RelyingParties { get; set; }
    public DbSet<CydetraIdentityProviderEntity> Schemes { get; set; }

    /// <summary>
    /// The store and Cydetra mappings are applied first and the base model last, so the base model's
    /// joins are set up against entities already mapped here.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // load internal model. 
        modelBuilder.ConfigureClientContext(storeOptions);
        modelBuilder.ConfigureResourcesContext(storeOptions);
            
        modelBuilder.ConfigureRelyingPartyContext();
        modelBuilder.ConfigureServiceProviderContext();
        modelBuilder.ConfigureCydetraIdentityProviderContext();
            
        // joins from base model
        base.OnModelCreating(modelBuilder);
    }
}
