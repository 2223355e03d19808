/*
 * Stores and reads API resources and API scopes in the Duende configuration database through an
 * Entity Framework context. Each API resource lives in two rows: the Duende ApiResource entity,
 * and a companion ExtendedApiResource that holds the Id and the normalized name. The two are
 * linked only by the resource name. Reads find the companion (or pair companions by name), load
 * the resource's child collections through IncludeChildData, then map both into the service model.
 * Resources without a companion are logged and skipped. Write methods only stage changes on the
 * context, so persisting them needs a later SaveChanges on the same context.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.BusinessLogic.Shared.Interfaces.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using ApiResource = GalviZa.Manager.BusinessLogic.Entities.Services.ApiResource;

public class DuendeApiResourceRepository(
    DuendeAllConfigurationDbContext context,
    ILogger logger,
    ILookupNormalizer normalizer,
    TimeProvider timeProvider) : IApiResourceRepository
{
    /// <summary>
    /// Each dependency is checked at construction, so a null argument throws ArgumentNullException
    /// there rather than on first use.
    /// </summary>
    private readonly DuendeAllConfigurationDbContext context = context ?? throw new ArgumentNullException(nameof(context));
    private readonly ILogger logger = logger ?? throw new ArgumentNullException(nameof(logger));
    private readonly ILookupNormalizer normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
    private readonly TimeProvider timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));



    /// <summary>
    /// Queues both rows for insertion: the Duende entity, and its companion, whose normalized name
    /// comes from the injected normalizer. AddAsync only begins tracking, so nothing is written and
    /// no database error appears until the context is saved.
    /// </summary>
    public async Task<IdentityResult> Add(ApiResource entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await context.ApiResources.AddAsync(entity.ToDuendeEntity());
        await context.ExtendedApiResources.AddAsync(entity.ToExtendedApiResource(normalizer));
        return IdentityResult.Success;
    }



    /// <summary>
    /// The id is the companion's Id, not the resource name. An unknown id, or a companion whose
    /// resource row is missing, still returns Success.
    /// </summary>
    public async Task<IdentityResult> Delete(string id)
    {
        // An empty string is rejected with ArgumentNullException, the same as null.
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        var extendedResource = await context.ExtendedApiResources.FirstOrDefaultAsync(x => x.Id == id);

        if (extendedResource != null)
        {
            context.ExtendedApiResources.Remove(extendedResource);

            // The companion's stored ApiResourceName is the only link to the Duende row, so the
            // companion must be found first.
            var resource = await context.ApiResources
                                .FirstOrDefaultAsync(x => x.Name == extendedResource.ApiResourceName);

            if (resource != null)
            {
                context.ApiResources.Remove(resource);
            }
        }
        return IdentityResult.Success;
    }



    public async Task<IdentityResult> Update(ApiResource entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        // The companion is fetched by Id before anything changes, because its stored name is the
        // key to the resource row, while entity.Name may already be a new name.
        var existingExtendedResource = await context.ExtendedApiResources.FirstOrDefaultAsync(x => x.Id == entity.Id) ?? throw new InvalidOperationException("existingExtendedResource");

        // The child collections are loaded here because the assignments below replace all four of
        // them.
        var existingResource = await context.ApiResources
            .Include(x => x.Scopes)
            .Include(x => x.Properties)
            .Include(x => x.UserClaims)
            .Include(x => x.Secrets)
            .FirstOrDefaultAsync(x => x.Name == existingExtendedResource.ApiResourceName) ?? throw new InvalidOperationException("existingResource");

        existingResource.Name = entity.Name;
        existingResource.DisplayName = entity.DisplayName;
        existingResource.Description = entity.Description;
        // The cast throws InvalidCastException when entity is an ApiResource that is not a
        // DuendeApiResource.
        existingResource.RequireResourceIndicator = ((DuendeApiResource)entity).RequireResourceIndicator;
        existingResource.Enabled = entity.Enabled;

        // The list is stored as one comma-joined string; for example, ["RS256", "ES256"] becomes
        // "RS256,ES256", and a null list stays null.
        existingResource.AllowedAccessTokenSigningAlgorithms = entity.AllowedAccessTokenSigningAlgorithms is null
            ? null
            : string.Join(",", entity.AllowedAccessTokenSigningAlgorithms);

        // Each child collection is rebuilt from the input rather than merged, and a null input
        // collection assigns null.
        existingResource.Scopes = entity.Scopes?.Select(x => new ApiResourceScope
        {
            Scope = x
        })
        .ToList();

        existingResource.Properties = entity.Properties?.Select(x => new ApiResourceProperty
        {
            Key = x.Key,
            Value = x.Value
        })
        .ToList();

        existingResource.UserClaims = entity.UserClaims?.Select(x => new ApiResourceClaim
        {
            Type = x
        })
        .ToList();

        existingResource.Secrets = entity.ApiSecrets?
            .Select(x => x.ToDuendeApiSecret())
            .ToList();

        // The timestamp comes from the injected TimeProvider in UTC, so a fake provider can fix
        // its value.
        existingResource.Updated = timeProvider.GetUtcNow().UtcDateTime;
        // The companion follows a rename so the name link survives. For example, renaming "orders"
        // to "orders-api" sets both Name and ApiResourceName to "orders-api".
        existingExtendedResource.ApiResourceName = entity.Name;
        existingExtendedResource.NormalizedName = normalizer.NormalizeName(entity.Name);

        context.ApiResources.Update(existingResource);
        context.ExtendedApiResources.Update(existingExtendedResource);
        return IdentityResult.Success;
    }


    public async Task<IEnumerable<ApiResource>> GetAll()
    {
        // Loads every resource and every companion into memory, then pairs them by exact name.
        // IncludeChildData then runs over the same unfiltered set so the fetched resources get
        // their child collections before mapping.
        var apiResourcesQuery = context.ApiResources;
        var apiResources = await apiResourcesQuery.ToListAsync();
        var extendedApiResources = await context.ExtendedApiResources.ToListAsync();
        await IncludeChildData(apiResourcesQuery);

        var services = new List<ApiResource>();
        foreach (var apiResource in apiResources)
        {
            // Each resource does a linear search through the companion list.
            var extendedApiResource = extendedApiResources.FirstOrDefault(x => x.ApiResourceName == apiResource.Name);
            if (extendedApiResource == null)
            {
                logger.LogWarning("No extended api resource found matching name {ApiResourceName}, will not be returned in the collection", apiResource.Name);
                continue;
            }
            services.Add(apiResource.ToDuendeService(extendedApiResource));
        }

        return services;
    }

    public async Task<(int, IEnumerable<ApiResource>)> FindResources(Pagination pagination, string? toMatch = null)
    {
        // A null match string becomes empty, and Contains("") is true for every row, so no filter
        // applies. Both sides are lowered, which makes the match case-insensitive.
        toMatch ??= "";
        toMatch = toMatch.ToLower();

        var apiResourcesQuery = context.ApiResources
            .Where(r => r.Name.ToLower().Contains(toMatch) || r.DisplayName.ToLower().Contains(toMatch))
            .OrderBy(r => r.Name);

        var apiResources = await apiResourcesQuery.ToListAsync();
        // Companion records are limited to the matched resources so that the list stays small. They
        // are still matched to resources by exact name below.
        var matchedNames = apiResources.Select(r => r.Name).ToList();
        var extendedApiResources = await context.ExtendedApiResources
                                    .Where(ext => matchedNames.Contains(ext.ApiResourceName))
                                    .ToListAsync();

        // This reruns the filtered, ordered query with each include, so only the children of
        // matched resources are loaded.
        await IncludeChildData(apiResourcesQuery);
        // The count covers every match before paging, so the caller gets the total as well as one
        // page.
        var count = apiResources.Count();
        var pagedResources = pagination.ApplyPagination(apiResources);
        var services = new List<ApiResource>();
        foreach (var apiResource in pagedResources)
        {
            var extendedApiResource = extendedApiResources.FirstOrDefault(x => x.ApiResourceName == apiResource.Name);
            if (extendedApiResource == null)
            {
                logger.LogWarning("No extended api resource found matching name {ApiResourceName}, will not be returned in the collection", apiResource.Name);
                continue;
            }
            services.Add(apiResource.ToDuendeService(extendedApiResource));
        }

        return (count, services);
    }



    /// <summary>
    /// The key is compared exactly against the companion's ApiResourceName. When no companion
    /// matches, a warning is logged and null is returned.
    /// </summary>
    public async Task<ApiResource> GetByApiResourceName(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            throw new ArgumentNullException(nameof(key));
        }

        var extendedApiResource = await context.ExtendedApiResources.FirstOrDefaultAsync(x => x.ApiResourceName == key);
        if (extendedApiResource == null)
        {
            logger.LogWarning("No extended api resource found matching api resource name {Key}. Returning null", key);
            return null!;
        }

        var query = context.ApiResources;
        var apiResource = await context.ApiResources.FirstOrDefaultAsync(x => x.Name == key);
        // Child data is loaded over the unfiltered resource set so that the single fetched
        // resource gets its collections.
        await IncludeChildData(query);
        return apiResource.ToDuendeService(extendedApiResource);
    }



    /// <summary>
    /// The id is the companion's Id. The resource row is then found through the companion's stored
    /// name.
    /// </summary>
    public async Task<ApiResource> GetById(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        var extendedResource = await context.ExtendedApiResources.FirstOrDefaultAsync(x => x.Id == id);
        if (extendedResource == null)
        {
            logger.LogWarning("No extended api resource found matching id {Id}. Returning null", id);
            return null!;
        }

        var query = context.ApiResources;

        var apiResource = await query.FirstOrDefaultAsync(x => x.Name == extendedResource.ApiResourceName);

        await IncludeChildData(query);
        return apiResource.ToDuendeService(extendedResource);
    }



    /// <summary>
    /// Only stages the insert; the scope is written when the context is saved.
    /// </summary>
    public async Task<IdentityResult> AddScope(Scope entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await context.ApiScopes.AddAsync(entity.ToDuendeEntity());
        return IdentityResult.Success;
    }



    /// <summary>
    /// An unknown name still returns Success; an empty name throws.
    /// </summary>
    public async Task<IdentityResult> DeleteScope(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        var scope = await context.ApiScopes.FirstOrDefaultAsync(x => x.Name == name);
        if (scope != null)
        {
            context.ApiScopes.Remove(scope);
        }
        return IdentityResult.Success;
    }



    /// <summary>
    /// A null, empty or whitespace query returns every scope. Otherwise the filter matches name or
    /// display name case-insensitively, and the results keep their name order.
    /// </summary>
    public async Task<IEnumerable<Scope>> GetScopes(string? query = null)
    {
        var apiScopes = context.ApiScopes
            .Include(x => x.UserClaims)
            .Include(x => x.Properties)
            .OrderBy(r => r.Name)
            .AsQueryable();

        if (!string.IsNullOrWhiteSpace(query))
        {
            var loweredQuery = query.ToLower();
            apiScopes = apiScopes.Where(r => r.Name.ToLower().Contains(loweredQuery) || r.DisplayName.ToLower().Contains(loweredQuery));
        }

        var apiScopesList = await apiScopes.ToListAsync();

        // The Select is not materialized, so each enumeration of the result maps the list again.
        return apiScopesList.Select(x => x.ToDuendeService());
    }

    public async Task<Scope?> GetByScopeName(string name)
    {
        // Null, empty and whitespace names all throw ArgumentException, unlike the other lookups,
        // which throw ArgumentNullException and accept whitespace.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));
        }

        var apiScope = await context.ApiScopes
            .Include(x => x.UserClaims)
            .Include(x => x.Properties)
            .FirstOrDefaultAsync(x => x.Name == name);

        if (apiScope == null)
        {
            // A missing scope is logged at Information level and returns null.
            logger.LogInformation("No api scope found matching api scope name {Name}", name);
            return null!;
        }

        return apiScope.ToDuendeService();
    }

    public async Task<IdentityResult> UpdateScope(Scope entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        // The scope is found by entity.Name, so the name acts as its key. A scope cannot be
        // renamed here, and an unknown name throws InvalidOperationException.
        var existingScope = await context.ApiScopes
            .Include(x => x.Properties)
            .Include(x => x.UserClaims)
            .FirstOrDefaultAsync(x => x.Name == entity.Name) ?? throw new InvalidOperationException("existingScope");

        existingScope.Name = entity.Name;
        existingScope.DisplayName = entity.DisplayName;
        existingScope.Description = entity.Description;
        existingScope.Required = entity.Required;
        existingScope.Emphasize = entity.Emphasize;
        existingScope.ShowInDiscoveryDocument = entity.ShowInDiscoveryDocument;

        // Properties and claims are replaced wholesale from the input, and a null input assigns
        // null.
        existingScope.Properties = entity.Properties?.Select(x => new ApiScopeProperty
        {
            Key = x.Key,
            Value = x.Value
        })
        .ToList();

        existingScope.UserClaims = entity.UserClaims?.Select(x => new ApiScopeClaim
        {
            Type = x
        })
        .ToList();

        return IdentityResult.Success;
    }

    /// <summary>
    /// Runs four separate loads over the given query, one per child collection, and discards their
    /// results. With a tracking context, the loaded children are attached to the resource instances
    /// already tracked. That is how the caller's earlier results get filled in.
    /// </summary>
    private async Task IncludeChildData(IQueryable<global::Duende.IdentityServer.EntityFramework.Entities.ApiResource> query)
    {
        await query
            .Include(x => x.Scopes)
            .LoadAsync();

        await query
            .Include(x => x.Secrets)
            .LoadAsync();

        await query
            .Include(x => x.UserClaims)
            .LoadAsync();

        await query
            .Include(x => x.Properties)
            .LoadAsync();
    }
}
