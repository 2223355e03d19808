/*
 * Entity Framework persisted grant context for Duende IdentityServer that keeps the
 * OperationalStoreOptions passed to its constructor and builds its model from them alone.
 */
using System;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Extensions;
using Duende.IdentityServer.EntityFramework.Options;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendePersistedGrantDbContext : PersistedGrantDbContext
{
	private readonly OperationalStoreOptions storeOptions;

    public DuendePersistedGrantDbContext(
		DbContextOptions<PersistedGrantDbContext> options,
		OperationalStoreOptions storeOptions) : base(options)
	{
		this.storeOptions = storeOptions ?? throw new ArgumentNullException(nameof(storeOptions));
	}

	protected override void OnModelCreating(ModelBuilder modelBuilder)
	{
		// The grant model follows the table settings held in the stored options.
		modelBuilder.ConfigurePersistedGrantContext(storeOptions);
	}
}
