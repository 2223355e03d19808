using Duende.IdentityServer.EntityFramework.Mappers;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using IdentityModel;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using Mappers.IdentityServerDuendeMappers;

/// <summary>
/// Each identity resource is two rows, a Duende row and an extended row, linked only by name
/// (extended IdentityResourceName equals Duende Name). Callers address a resource by the extended
/// row's Id.
/// </summary>
public class DuendeIdentityResourceRepository : IIdentityResourceRepository
{
	private readonly DuendeAllConfigurationDbContext context;
	private readonly ILogger logger;
	private readonly ILookupNormalizer normalizer;
	private readonly TimeProvider timeProvider;

	public DuendeIdentityResourceRepository(
		DuendeAllConfigurationDbContext context,
		ILogger logger,
		ILookupNormalizer normalizer,
		TimeProvider timeProvider)
	{
		this.context = context ?? throw new ArgumentNullException(nameof(context));
		this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
		this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
		this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
	}

	/// <summary>
	/// Both rows are only tracked here and nothing is saved. They are written together only when
	/// the caller calls SaveChanges on this context.
	/// </summary>
	public async Task<IdentityResult> Add(IdentityResource entity)
	{
		if (entity is null) throw new ArgumentNullException(nameof(entity));

		var resource = entity.ToDuendeEntity();
		await this.context.IdentityResources.AddAsync(resource);

		var extendedResource = entity.ToExtendedIdentityResource(this.normalizer);
		await this.context.ExtendedIdentityResources.AddAsync(extendedResource);

		return IdentityResult.Success;
	}

	/// <summary>
	/// An unknown id changes nothing and still returns Success. Nothing is saved here.
	/// </summary>
	public async Task<IdentityResult> Delete(string id)
	{
		if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
			
		var extendedResource = await this.context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.Id == id);
		if (extendedResource != null)
		{
			this.context.ExtendedIdentityResources.Remove(extendedResource);
				
			// The Duende row is found through the name on the extended row. If it is missing, only
			// the extended row is removed.
			var resource = await this.context.IdentityResources.FirstOrDefaultAsync(x => x.Name == extendedResource.IdentityResourceName);
			if(resource != null) this.context.IdentityResources.Remove(resource);
		}

		return IdentityResult.Success;
	}

	/// <summary>
	/// Duende rows with no matching extended row are left out with a warning. Extended rows with no
	/// Duende row are ignored.
	/// </summary>
	public async Task<IEnumerable<IdentityResource>> GetAll()
    {
	    var resources = await this.context.IdentityResources
		    .Include(x => x.UserClaims)
		    .Include(x => x.Properties)
		    .ToListAsync();

	    var extendedResources = await this.context.ExtendedIdentityResources.ToListAsync();

        var identityResources = new List<IdentityResource>();
        foreach (var identityResource in resources)
        {
	        var extendedResource = extendedResources.FirstOrDefault(x => x.IdentityResourceName == identityResource.Name);
	        if (extendedResource == null)
	        {
		        this.logger.LogWarning("No extended resource found matching identity resource name {IdentityResourceName}, will not be returned in the collection", identityResource.Name);
		        continue;
	        }

	        identityResources.Add(identityResource.ToDuendeService(extendedResource));
        }

        return identityResources;
    }

    /// <summary>
    /// Matches the stored Name exactly, not the normalized name. Returns null if either row is
    /// missing.
    /// </summary>
    public async Task<IdentityResource> GetByName(string key)
    {
	    if (string.IsNullOrEmpty(key)) throw new ArgumentNullException(nameof(key));

	    var resource = await this.context.IdentityResources
		    .Include(x => x.UserClaims)
		    .Include(x => x.Properties)
		    .FirstOrDefaultAsync(x => x.Name == key);

	    if (resource == null)
	    {
		    this.logger.LogInformation("No identity resource found matching identity resource name {Key}", key);
		    return null;
	    }

	    var extendedResource = await this.context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.IdentityResourceName == key);
	    if (extendedResource == null)
	    {
		    this.logger.LogWarning("No extended identity resource found matching identity resource name {Key}. Returning null", key);
		    return null;
	    }

	    return resource.ToDuendeService(extendedResource);
    }

    public async Task<IdentityResource> GetById(string id)
    {
	    if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));

	    // The id belongs to the extended row. The Duende row is then found by the name stored on
	    // it.
	    var extendedResource = await this.context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.Id == id);
	    if (extendedResource == null)
	    {
		    this.logger.LogInformation("No extended identity resource found matching id {Id}", id);
		    return null;
	    }

	    var resource = await this.context.IdentityResources
		    .Include(x => x.UserClaims)
		    .Include(x => x.Properties)
		    .FirstOrDefaultAsync(x => x.Name == extendedResource.IdentityResourceName);

	    if (resource is null)
	    {
		    this.logger.LogWarning("Cannot find resource using extended resource name {ExtendedResourceIdentityResourceName}. Returning null", extendedResource.IdentityResourceName);
		    return null;
	    }

	    return resource.ToDuendeService(extendedResource);
    }

    /// <summary>
    /// Renames by writing the new name to both rows and recomputing NormalizedName, so the name
    /// link holds. Throws if either row is missing.
    /// </summary>
    public async Task<IdentityResult> Update(IdentityResource entity)
    {
	    if (entity is null) throw new ArgumentNullException(nameof(entity));
			
	    var existingExtendedEntity = await this.context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.Id == entity.Id) ?? throw new InvalidOperationException($"existingExtendedEntity");
	    var existingEntity = await this.context.IdentityResources
		    .Include(x => x.UserClaims)
		    .Include(x => x.Properties)
		    .FirstOrDefaultAsync(x => x.Name == existingExtendedEntity.IdentityResourceName) ?? throw new InvalidOperationException($"existingEntity");
			
	    existingEntity.Name = entity.Name;
	    existingEntity.DisplayName = entity.DisplayName;
	    existingEntity.Description = entity.Description;
	    existingEntity.Enabled = entity.Enabled;
	    existingEntity.Emphasize = entity.Emphasize;
	    existingEntity.Required = entity.Required;
	    existingEntity.ShowInDiscoveryDocument = entity.ShowInDiscoveryDocument;
	    // Properties and user claims are replaced as a whole. A null list on the input sets null
	    // instead of keeping the existing items.
	    existingEntity.Properties = entity.Properties?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.IdentityResourceProperty{ Key = x.Key, Value = x.Value }).ToList();
	    existingEntity.UserClaims = entity.UserClaims?.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.IdentityResourceClaim { Type = x }).ToList();
	    // Read from the injected TimeProvider, so the stored time follows whatever clock is
	    // registered.
	    existingEntity.Updated = this.timeProvider.GetUtcNow().UtcDateTime;
			
	    existingExtendedEntity.IdentityResourceName = entity.Name;
	    existingExtendedEntity.NormalizedName = this.normalizer.NormalizeName(entity.Name);
			
	    // Only marks both rows modified; the caller's SaveChanges writes them.
	    this.context.IdentityResources.Update(existingEntity);
	    this.context.ExtendedIdentityResources.Update(existingExtendedEntity);
	    return IdentityResult.Success;
    }
}
