/*
 * Stores each identity resource as a pair of rows: a standard IdentityServer4 identity resource,
 * and an extended record that carries an Id and a normalized name. The two rows are linked only by
 * the extended record's IdentityResourceName matching the resource's Name. Reads find one half of
 * the pair, look up the other half by that name, and map both into the service model; they return
 * null or skip the item when either half is missing. Add, Update and Delete only stage changes in
 * the injected context and never call SaveChanges, so nothing reaches the database until the
 * context is saved elsewhere.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Entities.IdentityServer;
    using Entities.Services;
    using Interfaces.IdentityServer;
    using IdentityServer4.EntityFramework.Entities;
    using Mappers;
    using Mappers.IdentityServerMappers;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.Logging;
    using System.Collections.Generic;
    using Microsoft.AspNetCore.Authentication;
    using Microsoft.AspNetCore.Identity;
    using IdentityResource = Entities.Services.IdentityResource;

    public class IdentityServerIdentityResourceRepository : IIdentityResourceRepository
    {
        private readonly IdentityServerAllConfigurationDbContext context;
        private readonly ILogger logger;
        private readonly ILookupNormalizer normalizer;
        private readonly ISystemClock systemClock;

        public IdentityServerIdentityResourceRepository(
            IdentityServerAllConfigurationDbContext context,
            ILogger logger,
            ILookupNormalizer normalizer,
            ISystemClock systemClock)
        {
            // All four dependencies are required, so a null one fails at construction rather than
            // at first use.
            this.context = context ?? throw new ArgumentNullException(nameof(context));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            this.systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
        }

        public async Task<IdentityResult> Add(IdentityResource entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // Both halves go into the same context, so a single SaveChanges writes them together.
            var resource = entity.ToIdentityServerEntity();
            await context.IdentityResources.AddAsync(resource);

            // The extended half receives the normalizer, which Update also uses to fill
            // NormalizedName.
            var extendedResource = entity.ToExtendedIdentityResource(normalizer);
            await context.ExtendedIdentityResources.AddAsync(extendedResource);

            // Success is returned without any validation or duplicate-name check in this method.
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> Delete(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            // The id identifies the extended record, and the standard resource is then found
            // through that record's IdentityResourceName.
            var extendedResource = await context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.Id == id);

            // An unknown id is not an error: nothing is removed and Success is still returned.
            if (extendedResource != null)
            {
                context.ExtendedIdentityResources.Remove(extendedResource);

                var resource = await context.IdentityResources.FirstOrDefaultAsync(x => x.Name == extendedResource.IdentityResourceName);
                if (resource != null)
                {
                    // If the extended record exists but its named resource does not, only the
                    // extended record is removed.
                    context.IdentityResources.Remove(resource);    
                }
            }          
                        
            return IdentityResult.Success;
        }

        public async Task<IEnumerable<IdentityResource>> GetAll()
        {
            // Both tables are loaded whole and joined in memory by name, with UserClaims and
            // Properties included for the mapper. With 3 resources and 2 matching extended
            // records, 2 items are returned and one warning is logged.
            var resources = await context.IdentityResources.Include(x => x.UserClaims).Include(x => x.Properties).ToListAsync();
            var extendedIdentityResources = await context.ExtendedIdentityResources.ToListAsync();

            var identityResourceCollection = new List<IdentityResource>();
            foreach (var identityResource in resources)
            {
                // If several extended records share a name, the first one loaded is used.
                var extendedResource = extendedIdentityResources.FirstOrDefault(x => x.IdentityResourceName == identityResource.Name);
                if (extendedResource == null)
                {
                    logger.LogWarning($"No extended resource found matching identity resource name {identityResource.Name}. Identity Resource {identityResource.Name} will not be returned in the collection");
                    continue;
                }
                
                identityResourceCollection.Add(identityResource.ToIdentityServerService(extendedResource));
            }           

            return identityResourceCollection;
        }

        public async Task<IdentityResource> GetByName(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
            
            // This lookup runs the other way from GetById: it finds the resource by Name first,
            // then the extended record with the same name.
            var resource = await context.IdentityResources.Include(x => x.UserClaims).Include(x => x.Properties)
                .FirstOrDefaultAsync(x => x.Name == key);

            if (resource == null)
            {
                logger.LogInformation("No identity resource found matching identity resource name " + key);
                return null;
            }
            
            var extendedResource = await context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.IdentityResourceName == key);
            
            // A resource without its extended half is treated as not found, in the same way that
            // GetAll skips it.
            if (extendedResource == null)
            {
                logger.LogWarning("No extended identity resource found matching identity resource name " + key + ". Returning null");
                return null;
            }
            
            return resource.ToIdentityServerService(extendedResource);
        }

        public async Task<IdentityResource> GetById(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }
            
            // The search starts from the extended record's Id, then finds the resource through the
            // record's name.
            var extendedResource = await context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.Id == id);

            if (extendedResource == null)
            {
                logger.LogInformation("No extended identity resource found matching id " + id);
                return null;
            }

            var resource = await context.IdentityResources.Include(x => x.UserClaims).Include(x => x.Properties)
                .FirstOrDefaultAsync(x => x.Name == extendedResource.IdentityResourceName);
            
            if (resource == null)
            {
                logger.LogWarning("Cannot find resource using extended resource name " + extendedResource.IdentityResourceName + ". Returning null");
                return null;
            }
            
            return resource.ToIdentityServerService(extendedResource);
        }

        public async Task<IdentityResult> Update(IdentityResource entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // The Id selects the pair of rows, so Name may change. The extended record's
            // IdentityResourceName is rewritten below to keep the name link intact.
            var existingExtendedEntity = await context.ExtendedIdentityResources.FirstOrDefaultAsync(x => x.Id == entity.Id);

            if (existingExtendedEntity == null)
            {
                // Unlike Delete, a missing half here throws instead of returning a result.
                throw new InvalidOperationException(nameof(existingExtendedEntity));
            }

            var existingEntity = await context.IdentityResources.Include(x => x.UserClaims).Include(x => x.Properties)
                .FirstOrDefaultAsync(x => x.Name == existingExtendedEntity.IdentityResourceName);

            if (existingEntity == null)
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
            // Properties and claims are replaced with new objects rather than merged. A null
            // collection in the input sets the stored collection to null.
            existingEntity.Properties = entity.Properties?.Select(x => new IdentityResourceProperty()
            {
                Key = x.Key,
                Value = x.Value
            }).ToList();
            
            existingEntity.UserClaims = entity.UserClaims?.Select(x => new IdentityResourceClaim()
            {
                Type = x
            }).ToList();

            // This takes the DateTime of the clock's UtcNow value, which holds the UTC time
            // without a time zone kind.
            existingEntity.Updated = systemClock.UtcNow.DateTime;
            
            existingExtendedEntity.IdentityResourceName = entity.Name;
            existingExtendedEntity.NormalizedName = normalizer.NormalizeName(entity.Name);
            
            // Both entities are marked as modified in the tracker, and the write happens only when
            // the context is saved.
            this.context.IdentityResources.Update(existingEntity);
            this.context.ExtendedIdentityResources.Update(existingExtendedEntity);
            
            return IdentityResult.Success;
        }
    }
}
