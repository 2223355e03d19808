/*
 * Defines EF Core contexts over the Duende IdentityServer stores. The main context combines the
 * Duende client, resource and identity-provider tables with the Cydetra SAML service-provider and
 * WS-Federation relying-party tables in one model. That lets a single context track changes across
 * all of them. The two thinner contexts wrap the stock Duende persisted-grant and configuration
 * contexts. Their extra constructors fill in default store options when none are given.
 */
using Microsoft.EntityFrameworkCore;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.EntityFramework.Extensions;
using Duende.IdentityServer.EntityFramework.Options;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Extensions;
using Cydetra.WsFederation.EntityFramework.Entities;
using Cydetra.WsFederation.EntityFramework.Extensions;
using IdentityServerIdentityProvider = Duende.IdentityServer.EntityFramework.Entities.IdentityProvider;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeAllConfigurationDbContext : DuendeExtendedConfigurationDbContext
{
	/// <summary>
	/// Kept so OnModelCreating can pass the same options to the Duende model extensions that the
	/// base constructor received.
	/// </summary>
	private readonly ConfigurationStoreOptions storeOptions;

	public DuendeAllConfigurationDbContext(DbContextOptions<DuendeExtendedConfigurationDbContext> options, ConfigurationStoreOptions storeOptions) : base(options, storeOptions)
	{
		this.storeOptions = storeOptions ?? throw new ArgumentNullException(nameof(storeOptions));
	}

	public DbSet<Client> Clients { get; set; }
	public DbSet<IdentityResource> IdentityResources { get; set; }
	public DbSet<ApiResource> ApiResources { get; set; }
	public DbSet<ApiScope> ApiScopes { get; set; }
	public DbSet<ApiResourceScope> ApiResourceScopes { get; set; }
	public DbSet<IdentityServerIdentityProvider> IdentityProviders { get; set; }
	public DbSet<ServiceProvider> ServiceProviders { get; set; }
	public DbSet<RelyingParty> RelyingParties { get; set; }

	/// <summary>
	/// The five extension calls run before the base call, so the base class sees a model that
	/// already holds every bundled table.
	/// </summary>
	protected override void OnModelCreating(ModelBuilder modelBuilder)
	{
		modelBuilder.ConfigureClientContext(storeOptions);
		modelBuilder.ConfigureResourcesContext(storeOptions);
		modelBuilder.ConfigureConfigurationCompatibilityContext(storeOptions);
		modelBuilder.ConfigureRelyingPartyContext();
		modelBuilder.ConfigureServiceProviderContext();

		base.OnModelCreating(modelBuilder);
	}
}

public class DuendePersistedGrantDbContext : PersistedGrantDbContext
{
	/// <summary>
	/// Uses a fresh OperationalStoreOptions, so table names and schema are the Duende defaults.
	/// </summary>
	public DuendePersistedGrantDbContext(DbContextOptions<PersistedGrantDbContext> options)
		: base(options, new OperationalStoreOptions())
	{
	}

	public DuendePersistedGrantDbContext(DbContextOptions<PersistedGrantDbContext> options, OperationalStoreOptions storeOptions)
		: base(options, storeOptions)
	{
	}
}

public class DuendeConfigurationDbContext : ConfigurationDbContext
{
	/// <summary>
	/// Uses a fresh ConfigurationStoreOptions, so table names and schema are the Duende defaults.
	/// </summary>
	public DuendeConfigurationDbContext(DbContextOptions<ConfigurationDbContext> options)
		: base(options, new ConfigurationStoreOptions())
	{
	}

	public DuendeConfigurationDbContext(DbContextOptions<ConfigurationDbContext> options, ConfigurationStoreOptions storeOptions)
		: base(options, storeOptions)
	{
	}
}
