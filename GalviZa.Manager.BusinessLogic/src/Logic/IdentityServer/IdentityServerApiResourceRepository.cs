/*
 * Keeps API resources and API scopes in an Entity Framework context. Each API resource is held as
 * two records: an IdentityServer ApiResource and an extended record with the Id and a normalized
 * name, joined to it by resource name. The write methods only add, change or remove entities in
 * the context and then return IdentityResult.Success. No method here calls SaveChanges, so the
 * changes reach the database only when the context is saved by its owner. The read methods find
 * the extended record first, or load both sets, pair the records on name, load child collections
 * through IncludeChildData and map each pair to the service model.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities.IdentityServer;
using Entities.Services;
using global::IdentityServer4.EntityFramework.Entities;
using Interfaces.IdentityServer;
using Mappers;
using Mappers.IdentityServerMappers;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ApiResource = GalviZa.Manager.BusinessLogic.Entities.Services.ApiResource;
using GalviZa.Manager.BusinessLogic.Shared.Models;

/// <summary>
/// Every API resource operation keeps the two records in step. The Id of the extended record is the
/// key callers use, while the core record is reached through its name.
/// </summary>
public class IdentityServerApiResourceRepository : IApiResourceRepository
{
    /// <summary>
    /// The shared unit of work. Adds, removals and edits made by the methods below stay pending in
    /// it until it is saved.
    /// </summary>
    private readonly IdentityServerAllConfigurationDbContext context;
    private readonly ILogger                                 logger;
    /// <summary>
    /// Produces NormalizedName on the extended record, both when it is created through the mapper
    /// and when a resource is renamed in Update.
    /// </summary>
    private readonly ILookupNormalizer                       normalizer;
    /// <summary>
    /// The time source for the Updated stamp set in Update.
    /// </summary>
    private readonly ISystemClock                            systemClock;

    public IdentityServerApiResourceRepository(IdentityServerAllConfigurationDbContext context,
                                               ILogger                                 logger,
                                               ILookupNormalizer                       normalizer,
                                               ISystemClock                            systemClock)
    {
        this.context    = context    ?? throw new ArgumentNullException(nameof(context));
        this.logger     = logger     ?? throw new ArgumentNullException(nameof(logger));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.systemClock = systemClock ?? throw new ArgumentNullException(
                               nameof(systemClock));
    }

    /// <summary>
    /// Queues both the core and the extended record for insertion. Nothing is checked for an
    /// existing resource with the same name here, and nothing is written until the context is
    /// saved.
    /// </summary>
    public async Task<IdentityResult> Add(ApiResource entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        // add main api resource
        var identityServerApiResource = entity.ToIdentityServerEntity();
        await context.ApiResources.AddAsync(identityServerApiResource);

        // add extended api resource
        var identityServerExtendedApiResource = entity.ToExtendedApiResource(normalizer);
        await context.ExtendedApiResources.AddAsync(identityServerExtendedApiResource);

        return IdentityResult.Success;
    }

    /// <summary>
    /// An id with no matching extended record still returns Success, so deleting a missing resource
    /// is a silent no-op.
    /// </summary>
    public async Task<IdentityResult> Delete(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        // get and delete extended api resource

        var extendedResource =
            await context.ExtendedApiResources.FirstOrDefaultAsync(x => x.Id == id);
        // The core record is found only through the name stored on the extended record. If the
        // extended record is absent, a core record is left untouched even if one exists.
        if (extendedResource != null)
        {
            context.ExtendedApiResources.Remove(extendedResource);

            // get and delete core
            var existingResource = await context.ApiResources.FirstOrDefaultAsync(x
                                                                                      => x.Name
                                                                                          == extendedResource
                                                                                      .ApiResourceName);
            if (existingResource != null)
            {
                context.ApiResources.Remove(existingResource);
            }
        }

        return IdentityResult.Success;
    }

    /// <summary>
    /// Throws InvalidOperationException when the Id has no extended record or that record's name
    /// has no core record. Otherwise it overwrites every field and child collection with the values
    /// from the entity.
    /// </summary>
    public async Task<IdentityResult> Update(ApiResource entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        var existingExtendedResource = await context.ExtendedApiResources
                                                    .FirstOrDefaultAsync(x => x.Id == entity.Id);
        if (existingExtendedResource == null)
        {
            throw new InvalidOperationException(nameof(existingExtendedResource));
        }

        // The match uses the name stored on the extended record, not entity.Name, so renames work.
        // For example, if the stored name is "orders" and entity.Name is "orders-v2", the core
        // record is found by "orders" and then renamed to "orders-v2". The Includes load the
        // current children so that the whole-list replacements below act on the loaded
        // collections.
        var existingResource = await context.ApiResources
                                            .Include(x => x.Scopes)
                                            .Include(x => x.Properties)
                                            .Include(x => x.UserClaims)
                                            .Include(x => x.Secrets)
                                            .FirstOrDefaultAsync(x
                                                                     => x.Name
                                                                         == existingExtendedResource.ApiResourceName);
        if (existingResource == null)
        {
            throw new InvalidOperationException(nameof(existingResource));
        }

        // update core
        existingResource.Name        = entity.Name;
        existingResource.DisplayName = entity.DisplayName;
        existingResource.Description = entity.Description;
        existingResource.Enabled     = entity.Enabled;
        // The list is stored as one comma-joined string, so ["RS256","ES256"] becomes
        // "RS256,ES256". A null list stores null instead of an empty string.
        existingResource.AllowedAccessTokenSigningAlgorithms =
            entity.AllowedAccessTokenSigningAlgorithms is not null
                ? string.Join(",", entity.AllowedAccessTokenSigningAlgorithms)
                : null;
        // Each child collection is replaced as a whole rather than merged. A null list on the
        // entity sets that collection to null.
        existingResource.Scopes = entity.Scopes?.Select(x => new ApiResourceScope { Scope = x})
                                        .ToList();
        existingResource.Properties = entity.Properties?.Select(x => new ApiResourceProperty
                                                                     {
                                                                         Key   = x.Key,
                                                                         Value = x.Value
                                                                     })
                                            .ToList();
        existingResource.UserClaims = entity.UserClaims?.Select(x => new
                                                                         ApiResourceClaim { Type = x })
                                            .ToList();
        existingResource.Secrets =
            entity.ApiSecrets?.Select(x => x.ToIdentityServerApiSecret())
                  .ToList();
        // Takes the DateTime of the UTC DateTimeOffset, so the stored value is the UTC clock time.
        existingResource.Updated = systemClock.UtcNow.DateTime;

        // update extended
        existingExtendedResource.ApiResourceName = entity.Name;
        // Renaming must refresh both ApiResourceName and NormalizedName. Otherwise later lookups
        // by name, and the pairing in the read methods, would miss the resource.
        existingExtendedResource.NormalizedName  = normalizer.NormalizeName(entity.Name);

        context.ApiResources.Update(existingResource);
        context.ExtendedApiResources.Update(existingExtendedResource);

        return IdentityResult.Success;
    }

    public async Task<IEnumerable<ApiResource>> GetAll()
    {
        // The query stays unexecuted so IncludeChildData below can rerun it to load child rows for
        // the same resources.
        var apiResourcesQuery = context.ApiResources;
        var apiResources      = await apiResourcesQuery.ToListAsync();
        var extendedApiResources = await context.ExtendedApiResources
                                                .ToListAsync();

        // The children are fetched by later queries than the parent list. The mapping below relies
        // on the context attaching them to the parent entities it has already loaded.
        await IncludeChildData(apiResourcesQuery);

        var resources = new List<ApiResource>();

        // Pairs by name and takes the first extended record with that name. Resources with no
        // extended record are logged and left out, so the result can be shorter than the table.
        foreach (var apiResource in apiResources)
        {
            var extended = extendedApiResources.FirstOrDefault(x
                                                                   => x.ApiResourceName
                                                                       == apiResource.Name);
            if (extended == null)
            {
                logger.LogWarning(
                    $"No extended api resource found matching name {apiResource.Name}. ApiResource {apiResource.Name} will not be returned in the collection");
                continue;
            }

            resources.Add(apiResource.ToIdentityServerService(extended));
        }

        return resources;
    }

    public async Task<(int totalCount, IEnumerable<ApiResource> pagedResources)>
        FindResources(Pagination pagination, string? toMatch = null)
    {
        // A null search becomes "", and Contains("") is true for every name, so no filter returns
        // all resources. Matching ignores case: "Orders" becomes "orders" and matches a Name of
        // "OrdersApi".
        toMatch ??= "";
        toMatch =   toMatch.ToLower();

        var apiResourcesQuery = context.ApiResources
                                       .Where(r => r.Name.ToLower().Contains(toMatch)
                                                || r.DisplayName.ToLower().Contains(toMatch))
                                       .OrderBy(r => r.Name);
        var apiResources = await apiResourcesQuery.ToListAsync();
        var apiResourceNames = apiResources.Select(r => r.Name).ToList();
        // The extended records are filtered on the search text or on the names of the matched
        // resources. An API without an extended record is dropped below. Because totalCount is
        // taken before that drop, a page can hold fewer items than the count suggests.
        var extendedApiResources = await context.ExtendedApiResources
                                                .Where(ext => ext.NormalizedName.ToLower().Contains(toMatch)
                                                           || ext.ApiResourceName.ToLower()
                                                               .Contains(toMatch)
                                                           || apiResourceNames.Contains(ext.ApiResourceName))
                                                .ToListAsync();

        // Loads child rows only for the filtered resources, before any paging, so rows are fetched
        // for pages that are not returned as well.
        await IncludeChildData(apiResourcesQuery);

        // The count covers every match before paging, and it still counts resources later dropped
        // for a missing extended record.
        var totalCount        = apiResources.Count();
        var pagedApiResources = pagination.ApplyPagination(apiResources);

        var resources = new List<ApiResource>();

        foreach (var apiResource in pagedApiResources)
        {
            var extended = extendedApiResources.FirstOrDefault(x
                                                                   => x.ApiResourceName
                                                                       == apiResource.Name);
            if (extended == null)
            {
                logger.LogWarning(
                    $"No extended api resource found matching name {apiResource.Name}. ApiResource {apiResource.Name} will not be returned in the collection.");
                continue;
            }

            resources.Add(apiResource.ToIdentityServerService(extended));
        }

        return (totalCount, resources);
    }

    /// <summary>
    /// Looks up the extended record by exact resource name, with case counting. A miss is logged as
    /// a warning and returns null rather than throwing.
    /// </summary>
    public async Task<ApiResource?> GetByApiResourceName(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            throw new ArgumentNullException(nameof(key));
        }

        var extendedApiResource =
            await context.ExtendedApiResources.FirstOrDefaultAsync(x
                                                                       => x.ApiResourceName
                                                                           == key);

        if (extendedApiResource == null)
        {
            logger.LogWarning(
                $"No extended api resource found matching api resource name {key}. Returning null");
            return null;
        }

        var query       = context.ApiResources;
        var apiResource = await query.FirstOrDefaultAsync(x => x.Name == key);

        // The query is the whole ApiResources set, so this loads children for every API resource,
        // not just the one found. That load is what fills the found entity's collections before it
        // is mapped.
        await IncludeChildData(query);

        return apiResource.ToIdentityServerService(extendedApiResource);
    }

    /// <summary>
    /// Same path as GetByApiResourceName, except the extended record is found by Id and its stored
    /// name is then used to reach the core record.
    /// </summary>
    public async Task<ApiResource?> GetById(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        var extendedResource =
            await context.ExtendedApiResources.FirstOrDefaultAsync(x => x.Id == id);
        if (extendedResource == null)
        {
            logger.LogWarning($"No extended api resource found matching id {id}. Returning null");
            return null;
        }

        var query       = context.ApiResources;
        var apiResource = await query.FirstOrDefaultAsync(x => x.Name == extendedResource
                                                              .ApiResourceName);

        await IncludeChildData(query);

        return apiResource.ToIdentityServerService(extendedResource);
    }

    /// <summary>
    /// Queues the mapped scope for insertion on its own. Scopes have no extended record, unlike API
    /// resources.
    /// </summary>
    public async Task<IdentityResult> AddScope(Scope entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        var identityServerScope = entity.ToIdentityServerEntity();
        await context.ApiScopes.AddAsync(identityServerScope);

        return IdentityResult.Success;
    }

    /// <summary>
    /// A missing scope name is a no-op that still returns Success, as in Delete.
    /// </summary>
    public async Task<IdentityResult> DeleteScope(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        var existing = await context.ApiScopes.FirstOrDefaultAsync(
                           x => x.Name
                                == name);

        if (existing != null)
        {
            context.ApiScopes.Remove(existing);
        }

        return IdentityResult.Success;
    }

    /// <summary>
    /// Scopes use eager Includes in the query itself rather than IncludeChildData, which handles
    /// only ApiResource queries.
    /// </summary>
    public async Task<IEnumerable<Scope>> GetAllScopes()
    {
        var scopes = await context.ApiScopes
                                  .Include(x => x.UserClaims)
                                  .Include(x => x.Properties)
                                  .ToListAsync();

        return scopes.Select(x => x.ToIdentityServerService());
    }

    /// <summary>
    /// Unlike the other lookups, whitespace-only names are rejected too, with ArgumentException
    /// rather than ArgumentNullException. A miss is logged at information level and returns null.
    /// </summary>
    public async Task<Scope?> GetByScopeName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException(
                "Value cannot be null or whitespace.",
                nameof(name));
        }

        var apiScopeName = await context.ApiScopes
                                        .Include(x => x.UserClaims)
                                        .Include(x => x.Properties)
                                        .FirstOrDefaultAsync(x => x.Name == name);

        if (apiScopeName == null)
        {
            logger.LogInformation($"No api scope found matching api scope name {name}");
            return null;
        }

        return apiScopeName.ToIdentityServerService();
    }

    public async Task<IdentityResult> UpdateScope(Scope entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        // The scope is matched by entity.Name, so a scope cannot be renamed here, and the Name
        // assignment below writes back the same value.
        var existingScope = await context.ApiScopes
                                         .Include(x => x.UserClaims)
                                         .Include(x => x.Properties)
                                         .FirstOrDefaultAsync(x
                                                                  => x.Name
                                                                      == entity.Name);
        if (existingScope == null)
        {
            throw new InvalidOperationException(nameof(existingScope));
        }

        // update core
        existingScope.Name        = entity.Name;
        existingScope.DisplayName = entity.DisplayName;
        existingScope.Description = entity.Description;
        existingScope.Required    = entity.Required;
        existingScope.Emphasize   = entity.Emphasize;

        existingScope.ShowInDiscoveryDocument = entity.ShowInDiscoveryDocument;
        // As in Update, properties and claims are replaced as whole lists, and null on the entity
        // sets them to null.
        existingScope.Properties = entity.Properties?.Select(x => new ApiScopeProperty
                                                                  {
                                                                      Key   = x.Key,
                                                                      Value = x.Value
                                                                  })
                                         .ToList();
        existingScope.UserClaims =
            entity.UserClaims?.Select(x => new ApiScopeClaim { Type = x }).ToList();

        // No Update call is made on the context here, unlike Update. The edits are made on the
        // entity instance the query returned.
        return IdentityResult.Success;
    }

    /// <summary>
    /// Runs the given query four times, each time including one collection (scopes, secrets, user
    /// claims, properties) and discarding the results. Each collection therefore comes from its own
    /// query rather than one joined query, and the callers then read the children from their
    /// already loaded entities.
    /// </summary>
    private async Task IncludeChildData(IQueryable<global::IdentityServer4.EntityFramework.Entities.ApiResource> query)
    {
        await query.Include(x => x.Scopes)
                   .LoadAsync();

        await query.Include(x => x.Secrets)
                   .LoadAsync();

        await query.Include(x => x.UserClaims)
                   .LoadAsync();

        await query.Include(x => x.Properties)
                   .LoadAsync();
    }
}
