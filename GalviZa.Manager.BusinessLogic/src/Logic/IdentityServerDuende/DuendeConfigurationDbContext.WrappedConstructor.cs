/*
 * Entity Framework configuration context for Duende IdentityServer that builds its model entirely
 * from the stored ConfigurationStoreOptions. The constructor keeps the options, and
 * OnModelCreating applies the client, resource and identity provider mappings with them.
 */
using System;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Extensions;
using Duende.IdentityServer.EntityFramework.Options;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeConfigurationDbContext : ConfigurationDbContext
{
	private readonly ConfigurationStoreOptions storeOptions;

	public DuendeConfigurationDbContext(
		DbContextOptions<ConfigurationDbContext> options,
		ConfigurationStoreOptions storeOptions) : base(options)
	{
		// Null options are rejected at construction, before OnModelCreating can use them.
		this.storeOptions = storeOptions ?? throw new ArgumentNullException(nameof(storeOptions));
	}

	protected override void OnModelCreating(ModelBuilder modelBuilder)
	{
        // load internal model. 
        modelBuilder.ConfigureClientContext(storeOptions);
        modelBuilder.ConfigureResourcesContext(storeOptions);
        modelBuilder.ConfigureIdentityProviderContext(storeOptions);
	}
}
