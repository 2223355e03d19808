/*
 * Stores each identity resource as a pair of rows in one context. One is a Duende IdentityResource
 * entity. The other is an extended record that holds the resource's Id and normalized name and
 * points to the Duende row by an IdentityResourceName equal to its Name. Reads load both halves
 * and merge them with ToDuendeService, and return null or skip the item when either half is
 * missing. Add, Delete and Update change both sets together but never call SaveChanges, so their
 * changes stay pending in the context. The name is the only link, so it must stay identical on
 * both rows.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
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
    /// <summary>
    /// Source of the UTC time that Update writes to the Duende entity's Updated field.
    /// </summary>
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

    public async Task<IdentityResult> Add(IdentityResource entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }
        // Both rows are built from the same input, so their names match and later reads can join
        // them; here each is only tracked as Added.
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
        
        // The lookup starts from the extended record because only it holds the Id; an unknown id
        // removes nothing and still returns Success.
        var extendedResource = await context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.Id == id);
        if (extendedResource != null)
        {
            context.ExtendedIdentityResources.Remove(extendedResource);
            // The Duende row is found through the name kept on the extended record; if that row is
            // already gone, only the extended record is removed.
            var duendeResource = await context.IdentityResources.FirstOrDefaultAsync(x => x.Name == extendedResource.IdentityResourceName);
            if (duendeResource != null)
            {
                context.IdentityResources.Remove(duendeResource);
            }
        }
        
        return IdentityResult.Success;
    }

    public async Task<IEnumerable<IdentityResource>> GetAll()
    {
        // User claims and properties are loaded eagerly so the mapper sees them; each table is
        // read in full, once.
        var resources = await context.IdentityResources
            .Include(x => x.UserClaims)
            .Include(x => x.Properties)
            .ToListAsync();
        var extendedResources = await context.ExtendedIdentityResources.ToListAsync();
        
        List<IdentityResource> identityResources = new List<IdentityResource>();
        foreach (var identityResource in resources)
        {
            // Matches by exact name, and if several extended records share a name the first one is
            // used. Extended records with no Duende row are never returned, since the loop runs
            // over Duende rows.
            var extendedResource = extendedResources.FirstOrDefault(x => x.IdentityResourceName == identityResource.Name);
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
        
        // The key is compared with the Duende Name as given, without passing through the
        // normalizer.
        var resource = await context.IdentityResources.Include(x => x.UserClaims).Include(x => x.Properties).FirstOrDefaultAsync(x => x.Name == key);
        if (resource == null)
        {
            logger.LogInformation("No identity resource found matching identity resource name {Key}", key);
            return null;
        }

        // A Duende row without its extended half is treated as not found, as in GetAll.
        var extendedResource = await context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.IdentityResourceName == key);
        if (extendedResource == null)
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
        
        // The name stored on the extended record leads to the Duende row; a name with no matching
        // row yields null with a warning.
        var resource = await context.IdentityResources.Include(x => x.UserClaims).Include(x => x.Properties).FirstOrDefaultAsync(x => x.Name == extendedResource.IdentityResourceName);
        if (resource == null)
        {
            logger.LogWarning("Cannot find resource using extended resource name {ExtendedResourceIdentityResourceName}. Returning null", extendedResource.IdentityResourceName);
            return null;
        }
        
        return resource.ToDuendeService(extendedResource);
    }

    public async Task<IdentityResult> Update(IdentityResource entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }
        
        // The extended record is read first because its stored name, before this update changes
        // it, is what locates the Duende row. If either half is missing, the method throws
        // InvalidOperationException rather than returning a failed result.
        var existingExtendedEntity = await context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.Id == entity.Id);
        if (existingExtendedEntity == null)
        {
            throw new InvalidOperationException("existingExtendedEntity");
        }
        var existingEntity = await context.IdentityResources.Include(x => x.UserClaims).Include(x => x.Properties).FirstOrDefaultAsync(x => x.Name == existingExtendedEntity.IdentityResourceName );
        if (existingEntity == null)
        {
            throw new InvalidOperationException("existingEntity");
        }

        existingEntity.Name = entity.Name;
        existingEntity.DisplayName = entity.DisplayName;
        existingEntity.Description = entity.Description;
        existingEntity.Enabled = entity.Enabled;
        existingEntity.Emphasize = entity.Emphasize;
        existingEntity.Required = entity.Required;
        existingEntity.ShowInDiscoveryDocument = entity.ShowInDiscoveryDocument;
        // Properties and claims are replaced wholesale with new child entities built from the
        // input; a null collection on the input sets the navigation to null.
        existingEntity.Properties = entity.Properties?.Select(x => new IdentityResourceProperty{Key = x.Key, Value = x.Value}).ToList();
        existingEntity.UserClaims = entity.UserClaims?.Select(x => new IdentityResourceClaim{Type = x})
            .ToList();
        // Stamps the current UTC time from the injected provider.
        existingEntity.Updated = timeProvider.GetUtcNow().UtcDateTime;

        // The extended record takes the new name so the name link between the two rows still holds
        // after a rename; NormalizedName is recomputed to match.
        existingExtendedEntity.IdentityResourceName = entity.Name;
        existingExtendedEntity.NormalizedName = normalizer.NormalizeName(entity.Name);
        // Both entities are only marked as modified; nothing is written until the context is
        // saved.
        context.IdentityResources.Update(existingEntity);
        context.ExtendedIdentityResources.Update(existingExtendedEntity);
        return IdentityResult.Success;
    }
}
