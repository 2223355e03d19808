using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ApiResource = GalviZa.Manager.BusinessLogic.Entities.Services.ApiResource;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

/// <summary>
/// Each API is stored as a Duende ApiResource plus a companion ExtendedApiResource that holds the
/// Id and normalized name. The two are linked by name: ExtendedApiResource.ApiResourceName equals
/// ApiResource.Name.
/// </summary>
public class DuendeApiResourceRepository : IApiResourceRepository
{
    private readonly DuendeAllConfigurationDbContext context;
    private readonly ILogger logger;
    private readonly ILookupNormalizer normalizer;
    private readonly TimeProvider timeProvider;


    public DuendeApiResourceRepository(DuendeAllConfigurationDbContext context, ILogger logger,
        ILookupNormalizer normalizer, TimeProvider timeProvider)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }


    public async Task<IdentityResult> Add(ApiResource entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        // Both records are only staged on the context here. Nothing is written until the context's
        // changes are saved elsewhere, so the two inserts land together in that save.
        var duendeApiResource = entity.ToDuendeEntity();
        var extendedApiResource = entity.ToExtendedApiResource(normalizer);

        await context.ApiResources.AddAsync(duendeApiResource);
        await context.ExtendedApiResources.AddAsync(extendedApiResource);


        return IdentityResult.Success;
    }


    public async Task<IdentityResult> Delete(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        // Deletion is keyed by the companion's Id. If no companion exists, nothing is removed and
        // Success is still returned.
        var existingApiResource = await context.ExtendedApiResources.FirstOrDefaultAsync(x => x.Id == id);

        if (existingApiResource != null)
        {
            context.ExtendedApiResources.Remove(existingApiResource);

            var duendeApiResource =
                await context.ApiResources.FirstOrDefaultAsync(x => x.Name == existingApiResource.ApiResourceName);

            if (duendeApiResource != null)
            {
                // The ApiResource is removed only when one exists with the companion's name. A
                // missing one still leaves the companion staged for removal.
                context.ApiResources.Remove(duendeApiResource);
            }
        }


        return IdentityResult.Success;
    }


    public async Task<IdentityResult> Update(ApiResource entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        // The companion is found by Id first because it holds the current name. Its
        // ApiResourceName has to be read before the rename below overwrites it.
        var existingExtendedResource = await context.ExtendedApiResources.FirstOrDefaultAsync(x => x.Id == entity.Id);

        if (existingExtendedResource == null)
        {
            throw new InvalidOperationException(nameof(existingExtendedResource));
        }

        var existingResource =
            await context.ApiResources
                .Include(x => x.Scopes)
                .Include(x => x.Secrets)
                .Include(x => x.UserClaims)
                .Include(x => x.Properties)
                .FirstOrDefaultAsync(x => x.Name == existingExtendedResource.ApiResourceName);

        if (existingResource == null)
        {
            throw new InvalidOperationException(nameof(existingResource));
        }

        existingResource.Name = entity.Name;
        existingResource.DisplayName = entity.DisplayName;
        existingResource.Description = entity.Description;
        // This cast throws InvalidCastException unless the caller passes a DuendeApiResource.
        existingResource.RequireResourceIndicator = ((DuendeApiResource)entity).RequireResourceIndicator;
        existingResource.Enabled = entity.Enabled;

        existingResource.AllowedAccessTokenSigningAlgorithms = entity.AllowedAccessTokenSigningAlgorithms != null
            ? string.Join(",", entity.AllowedAccessTokenSigningAlgorithms)
            : null;

        // A null source collection sets the navigation to null rather than to an empty list.
        // Non-null collections are replaced wholesale with new child entities.
        existingResource.Scopes = entity.Scopes?.Select(x => new ApiResourceScope { Scope = x }).ToList();
        existingResource.Properties = entity.Properties?
            .Select(x => new ApiResourceProperty { Key = x.Key, Value = x.Value }).ToList();

        existingResource.UserClaims = entity.UserClaims?.Select(x => new ApiResourceClaim { Type = x }).ToList();
        existingResource.Secrets = entity.ApiSecrets?.Select(x => x.ToDuendeApiSecret()).ToList();

        existingResource.Updated = timeProvider.GetUtcNow().UtcDateTime;

        // The companion's name and normalized name are kept in step with the renamed resource so
        // that name-based lookups still pair the two records.
        existingExtendedResource.ApiResourceName = entity.Name;
        existingExtendedResource.NormalizedName = normalizer.NormalizeName(entity.Name);

        context.ApiResources.Update(existingResource);
        context.ExtendedApiResources.Update(existingExtendedResource);

        return IdentityResult.Success;
    }


    public async Task<IEnumerable<ApiResource>> GetAll()
    {
        var apiResourcesQuery = context.ApiResources;
        var apiResources = await apiResourcesQuery.ToListAsync();
        var extendedApiResources = await context.ExtendedApiResources.ToListAsync();

        // This fills child collections on the tracked apiResources list through fix-up. It must
        // come before ToDuendeService so the mapped services carry scopes, secrets, claims and
        // properties.
        await IncludeChildData(apiResourcesQuery);

        var result = new List<ApiResource>();

        foreach (var apiResource in apiResources)
        {
            // Resources with no companion are logged and left out rather than failing the whole
            // listing.
            var extended = extendedApiResources.FirstOrDefault(x => x.ApiResourceName == apiResource.Name);

            if (extended == null)
            {
                logger.LogWarning(
                    "No extended api resource found matching name {ApiResourceName}, will not be returned in the collection",
                    apiResource.Name);
                continue;
            }

            result.Add(apiResource.ToDuendeService(extended));
        }

        return result;
    }


    public async Task<(int Total, IEnumerable<ApiResource> Resources)> FindResources(
        Pagination pagination, string? toMatch = null)
    {
        // A null search text becomes empty, and Contains("") matches every row, so no filter means
        // all resources.
        toMatch ??= "";
        // Both sides are lowered so the match ignores case. For example, "Orders" matches a name
        // of "ORDERS-api".
        toMatch = toMatch.ToLower();

        var apiResourcesQuery = context.ApiResources
            .Where(r => r.Name.ToLower().Contains(toMatch) || r.DisplayName.ToLower().Contains(toMatch))
            .OrderBy(r => r.Name);

        var apiResources = await apiResourcesQuery.ToListAsync();

        var matchedNames = apiResources.Select(r => r.Name).ToList();

        var extendedApiResources = await context.ExtendedApiResources
            .Where(ext => matchedNames.Contains(ext.ApiResourceName))
            .ToListAsync();

        // This runs after the list is loaded so fix-up fills child data on the same tracked
        // entities that are paged below.
        await IncludeChildData(apiResourcesQuery);

        // The total is taken from the full filtered list before paging, so callers get the overall
        // match count. For example, 25 matches on a page of 10 gives total 25 with at most 10
        // items.
        var total = apiResources.Count();

        var paginatedApiResource = pagination.ApplyPagination(apiResources);

        var result = new List<ApiResource>();

        foreach (var apiResource in paginatedApiResource)
        {
            var extended = extendedApiResources.FirstOrDefault(x => x.ApiResourceName == apiResource.Name);

            if (extended == null)
            {
                logger.LogWarning(
                    "No extended api resource found matching name {ApiResourceName}, will not be returned in the collection",
                    apiResource.Name);
                continue;
            }

            result.Add(apiResource.ToDuendeService(extended));
        }

        return (total, result);
    }


    public async Task<ApiResource?> GetByApiResourceName(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            throw new ArgumentNullException(nameof(key));
        }

        // The companion is checked first, so a resource without one yields null even if the
        // ApiResource itself exists.
        var extendedApiResource = await context.ExtendedApiResources.FirstOrDefaultAsync(x => x.ApiResourceName == key);

        if (extendedApiResource == null)
        {
            logger.LogWarning(
                "No extended api resource found matching api resource name {Key}. Returning null", key);
            return null;
        }

        var query = context.ApiResources;

        var apiResource = await query.FirstOrDefaultAsync(x => x.Name == key);

        // Fix-up fills the child collections of the already loaded apiResource before it is
        // mapped.
        await IncludeChildData(query);

        return apiResource.ToDuendeService(extendedApiResource);
    }


    public async Task<ApiResource?> GetById(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        var extendedResource = await context.ExtendedApiResources.FirstOrDefaultAsync(x => x.Id == id);

        if (extendedResource == null)
        {
            logger.LogWarning(
                "No extended api resource found matching id {Id}. Returning null", id);
            return null;
        }

        var query = context.ApiResources;

        var apiResource = await query.FirstOrDefaultAsync(x => x.Name == extendedResource.ApiResourceName);

        // As in GetByApiResourceName, fix-up populates the tracked resource's children before
        // mapping.
        await IncludeChildData(query);

        return apiResource.ToDuendeService(extendedResource);
    }


    public async Task<IdentityResult> AddScope(Scope entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        var duendeApiScope = entity.ToDuendeEntity();

        await context.ApiScopes.AddAsync(duendeApiScope);

        return IdentityResult.Success;
    }


    public async Task<IdentityResult> DeleteScope(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        var existingApiScope = await context.ApiScopes.FirstOrDefaultAsync(x => x.Name == name);

        if (existingApiScope != null)
        {
            context.ApiScopes.Remove(existingApiScope);
        }

        return IdentityResult.Success;
    }


    public async Task<IEnumerable<Scope>> GetAllScopes()
    {
        var query = await context.ApiScopes
            .Include(x => x.UserClaims)
            .Include(x => x.Properties)
            .ToListAsync();

        return query.Select(x => x.ToDuendeService());
    }


    public async Task<Scope?> GetByScopeName(string name)
    {
        // Unlike the other lookups, this one also rejects whitespace-only names and throws
        // ArgumentException.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));
        }

        var result = await context.ApiScopes
            .Include(x => x.UserClaims)
            .Include(x => x.Properties)
            .FirstOrDefaultAsync(x => x.Name == name);

        if (result == null)
        {
            logger.LogInformation("No api scope found matching api scope name {Name}", name);
            return null;
        }

        return result.ToDuendeService();
    }


    public async Task<IdentityResult> UpdateScope(Scope entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        // Scopes are matched by Name, so a scope's name cannot be changed through this method. The
        // Name assignment below only rewrites the same value.
        var existingScope = await context.ApiScopes
            .Include(x => x.UserClaims)
            .Include(x => x.Properties)
            .FirstOrDefaultAsync(x => x.Name == entity.Name);

        if (existingScope == null)
        {
            throw new InvalidOperationException(nameof(existingScope));
        }

        existingScope.Name = entity.Name;
        existingScope.DisplayName = entity.DisplayName;
        existingScope.Description = entity.Description;
        existingScope.Required = entity.Required;
        existingScope.Emphasize = entity.Emphasize;
        existingScope.ShowInDiscoveryDocument = entity.ShowInDiscoveryDocument;

        // No Update call is needed here, because the scope was loaded through the tracking context
        // and its changes are detected when the context saves.
        existingScope.Properties = entity.Properties?
            .Select(x => new ApiScopeProperty { Key = x.Key, Value = x.Value })
            .ToList();

        existingScope.UserClaims = entity.UserClaims
            ?.Select(x => new ApiScopeClaim { Type = x }).ToList();

        return IdentityResult.Success;
    }


    /// <summary>
    /// Loading each child collection with a separate query relies on EF Core relationship fix-up.
    /// Entities already tracked from the caller's earlier query get their Scopes, Secrets,
    /// UserClaims and Properties filled in, so this must run on the same context, with tracking on,
    /// before mapping.
    /// </summary>
    private async Task IncludeChildData(IQueryable<global::Duende.IdentityServer.EntityFramework.Entities.ApiResource> query)
    {
        await query.Include(x => x.Scopes).LoadAsync();
        await query.Include(x => x.Secrets).LoadAsync();
        await query.Include(x => x.UserClaims).LoadAsync();
        await query.Include(x => x.Properties).LoadAsync();
    }
}
