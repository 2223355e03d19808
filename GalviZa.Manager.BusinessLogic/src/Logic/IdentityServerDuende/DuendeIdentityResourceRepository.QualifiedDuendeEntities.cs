/*
 * Stores each identity resource as two rows: a Duende IdentityResource keyed by name and an
 * ExtendedIdentityResource carrying the Id and normalized name. They are linked when
 * IdentityResourceName equals the Duende Name. Each read resolves one row, follows the link to the
 * other and maps both into a single service entity; a missing partner yields null or, in GetAll, a
 * skipped resource. Add, Delete and Update only stage changes on the shared context and never
 * save. The caller must call SaveChanges on the same context for the two rows to be written
 * together.
 */
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Duende.IdentityServer.EntityFramework.Entities;
using IdentityResource = GalviZa.Manager.BusinessLogic.Entities.Services.IdentityResource;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeIdentityResourceRepository : IIdentityResourceRepository
{
	private readonly DuendeAllConfigurationDbContext context;
	private readonly ILogger logger;
	private readonly ILookupNormalizer normalizer;
	private readonly TimeProvider timeProvider;

	/// <summary>
	/// The ILookupNormalizer produces NormalizedName on add and update. The TimeProvider stamps
	/// Updated, so tests can fix the clock.
	/// </summary>
	public DuendeIdentityResourceRepository(DuendeAllConfigurationDbContext context, ILogger logger, ILookupNormalizer normalizer, TimeProvider timeProvider)
	{
		this.context = context ?? throw new ArgumentNullException(nameof(context));
		this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
		this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
		this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
	}

	public async Task<IdentityResult> Add(IdentityResource entity)
	{
		if (entity is null)
		{
			throw new ArgumentNullException(nameof(entity));
		}

		// Both rows are built from the same entity so their names match and the link holds.
		var duendeEntity = entity.ToDuendeEntity();

		await context.IdentityResources.AddAsync(duendeEntity);

		var extendedEntity = entity.ToExtendedIdentityResource(normalizer);
		await context.ExtendedIdentityResources.AddAsync(extendedEntity);

		return IdentityResult.Success;
	}

	public async Task<IdentityResult> Delete(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			throw new ArgumentNullException(nameof(id));
		}

		// Lookup starts from the extended row because only it holds the Id; an unknown Id removes
		// nothing and still reports success.
		var extendedResource = await context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.Id == id);
		if (extendedResource != null)
		{
			context.ExtendedIdentityResources.Remove(extendedResource);

			// Remove only marks the extended row as deleted, so its IdentityResourceName is still
			// readable for finding the linked Duende row.
			var deletedIdentityResource = await context.IdentityResources.FirstOrDefaultAsync(x => x.Name == extendedResource.IdentityResourceName);
			if (deletedIdentityResource != null)
			{
				context.IdentityResources.Remove(deletedIdentityResource);
			}
		}

		return IdentityResult.Success;
	}

	public async Task<IEnumerable<IdentityResource>> GetAll()
	{
		// Both tables are loaded whole and joined in memory, with claims and properties eagerly
		// included so the mapper sees them.
		var resources = await context.IdentityResources.Include(x => x.UserClaims).Include(x => x.Properties).ToListAsync();
		var extendedResources = await context.ExtendedIdentityResources.ToListAsync();
		var identityResources = new List<IdentityResource>();

		foreach (var identityResource in resources)
		{
			// Extended rows with no matching Duende name are never visited. If two extended rows
			// share a name, only the first is used.
			var extendedResource = extendedResources.FirstOrDefault(x =>
			{
				return x.IdentityResourceName == identityResource.Name;
			});

			if (extendedResource == null)
			{
				logger.LogWarning(
					"No extended resource found matching identity resource name {IdentityResourceName}, will not be returned in the collection",
					identityResource.Name);
			}
			else
			{
				identityResources.Add(identityResource.ToDuendeService(extendedResource));
			}
		}

		return identityResources;
	}

	public async Task<IdentityResource?> GetByName(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			throw new ArgumentNullException(nameof(key));
		}

		// Claims and properties are included because ToDuendeService maps them into the returned
		// entity.
		var resource = await context.IdentityResources.Include(x => x.UserClaims).Include(x => x.Properties)
			.FirstOrDefaultAsync(x => x.Name == key);
		if (resource is null)
		{
			logger.LogInformation("No identity resource found matching identity resource name {Key}", key);
			return null;
		}

		// Both rows must exist; a Duende row without its extended partner is treated as not found.
		var extendedResource = await context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.IdentityResourceName == key);
		if (extendedResource is null)
		{
			logger.LogWarning("No extended identity resource found matching identity resource name {Key}. Returning null", key);
			return null;
		}

		return resource.ToDuendeService(extendedResource);
	}

	public async Task<IdentityResource?> GetById(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			throw new ArgumentNullException(nameof(id));
		}

		var extendedResource = await context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.Id == id);
		if (extendedResource == null)
		{
			logger.LogInformation("No extended identity resource found matching id {Id}", id);
			return null;
		}

		var resource = await context.IdentityResources.Include(x => x.UserClaims).Include(x => x.Properties)
			.FirstOrDefaultAsync(x => x.Name == extendedResource.IdentityResourceName);
		if (resource is null)
		{
			logger.LogWarning("Cannot find resource using extended resource name {ExtendedResourceIdentityResourceName}. Returning null", extendedResource.IdentityResourceName);
			return null;
		}

		return resource.ToDuendeService(extendedResource);
	}

	public async Task<IdentityResult> Update(IdentityResource entity)
	{
		if (entity is null)
		{
			throw new ArgumentNullException(nameof(entity));
		}

		// Unlike the read methods, a missing row here throws rather than returning null, because
		// there is nothing to update.
		var existingExtendedEntity = await context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.Id == entity.Id);
		if (existingExtendedEntity is null)
		{
			throw new InvalidOperationException(nameof(existingExtendedEntity));
		}

		var existingEntity = await context.IdentityResources.Include(x => x.UserClaims).Include(x => x.Properties)
			.FirstOrDefaultAsync(x => x.Name == existingExtendedEntity.IdentityResourceName);
		if (existingEntity is null)
		{
			throw new InvalidOperationException(nameof(existingEntity));
		}

		existingEntity.Name = entity.Name;
		existingEntity.DisplayName = entity.DisplayName;
		existingEntity.Description = entity.Description;
		existingEntity.Enabled = entity.Enabled;
		existingEntity.Emphasize = entity.Emphasize;
		existingEntity.Required = entity.Required;
		existingEntity.ShowInDiscoveryDocument = entity.ShowInDiscoveryDocument;
		// The child collections are replaced with new objects rather than merged. For example, a
		// resource with claims [email] updated with [email, phone] gets two new claim entities. A
		// null input collection becomes null here.
		existingEntity.Properties = entity.Properties?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.IdentityResourceProperty()
		{
			Key = x.Key,
			Value = x.Value
		}).ToList();
		existingEntity.UserClaims = entity.UserClaims?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.IdentityResourceClaim()
		{
			Type = x
		}).ToList();
		existingEntity.Updated = timeProvider.GetUtcNow().UtcDateTime;

		// Both name fields change together. Renaming "profile" to "profile2" sets the Duende Name
		// and IdentityResourceName to "profile2", so a later GetByName("profile2") still finds
		// both rows.
		existingExtendedEntity.IdentityResourceName = entity.Name;
		existingExtendedEntity.NormalizedName = normalizer.NormalizeName(entity.Name);

		// The rows are already tracked from the queries above; Update marks them modified for the
		// caller's later save.
		context.IdentityResources.Update(existingEntity);
		context.ExtendedIdentityResources.Update(existingExtendedEntity);

		return IdentityResult.Success;
	}
}
