/*
 * Stores and reads API resources and API scopes through a Duende IdentityServer configuration
 * context. Each Duende ApiResource row is paired with an extended record that points to it by
 * resource name. Reads fetch both sides, match them by name and map each pair through
 * ToDuendeService. Resources with no extended record are left out and a warning is logged. Writes
 * only stage changes on the context; nothing here saves them. IncludeChildData fills the child
 * collections of resources the context already tracks, so it must run on the same context as the
 * query it completes.
 */
using System.Linq.Expressions;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ApiResource = GalviZa.Manager.BusinessLogic.Entities.Services.ApiResource;
using ApiResourceScope = Duende.IdentityServer.EntityFramework.Entities.ApiResourceScope;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeApiResourceRepository : IApiResourceRepository
{
    /// <summary>
    /// Holds both the Duende configuration tables and the ExtendedApiResources table, so a resource
    /// and its extended record are staged in one unit of work.
    /// </summary>
    private readonly DuendeAllConfigurationDbContext context;
    private readonly ILogger logger;
    private readonly ILookupNormalizer normalizer;
    private readonly TimeProvider timeProvider;

    public DuendeApiResourceRepository(DuendeAllConfigurationDbContext context, ILogger logger, ILookupNormalizer normalizer,
        TimeProvider timeProvider)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    /// <summary>
    /// Stages the Duende resource row and its extended record together. The extended record gets a
    /// normalized name from the normalizer. Neither is saved until the context is saved.
    /// </summary>
    public async Task<IdentityResult> Add(ApiResource entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await this.context.ApiResources.AddAsync(entity.ToDuendeEntity());
        await this.context.ExtendedApiResources.AddAsync(entity.ToExtendedApiResource(this.normalizer));
        return IdentityResult.Success;
    }

    /// <summary>
    /// The id is the extended record's Id, not the resource name. An unknown id changes nothing and
    /// still returns Success. An empty or null id throws ArgumentNullException.
    /// </summary>
    public async Task<IdentityResult> Delete(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        var extenedResource = await this.context.ExtendedApiResources.FirstOrDefaultAsync(x => x.Id == id);

        if (extenedResource != null)
        {
            this.context.ExtendedApiResources.Remove(extenedResource);
            // The resource row is found through the extended record's ApiResourceName. If no row
            // has that name, only the extended record is removed.
            var resource = await this.context.ApiResources
                .FirstOrDefaultAsync(x => x.Name == extenedResource.ApiResourceName);
            if (resource != null)
            {
                this.context.ApiResources.Remove(resource);
            }
        }

        return IdentityResult.Success;
    }

    /// <summary>
    /// Finds the extended record by entity.Id, then the resource row by the name stored on that
    /// record, so a rename is found under the old name. Throws InvalidOperationException if either
    /// record is missing.
    /// </summary>
    public async Task<IdentityResult> Update(ApiResource entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        var existingExtendedResource = await this.context.ExtendedApiResources.FirstOrDefaultAsync(x => x.Id == entity.Id);

        if (existingExtendedResource == null)
        {
            throw new InvalidOperationException(nameof(existingExtendedResource));
        }

        // The four child collections are loaded with the resource so EF knows the stored child
        // rows that the new lists assigned below replace.
        var existingResource =
            await this.context.ApiResources.Include(x => x.Scopes).Include(x => x.Secrets).Include(x => x.UserClaims)
                .Include(x => x.Properties).FirstOrDefaultAsync(x => x.Name == existingExtendedResource.ApiResourceName);

        if (existingResource == null)
        {
            throw new InvalidOperationException(nameof(existingResource));
        }

        existingResource.Name = entity.Name;
        existingResource.DisplayName = entity.DisplayName;
        existingResource.Description = entity.Description;
        // The cast throws InvalidCastException if the entity passed in is not a DuendeApiResource.
        existingResource.RequireResourceIndicator = ((DuendeApiResource)entity).RequireResourceIndicator;
        existingResource.Enabled = entity.Enabled;
        // Signing algorithms are stored as one comma-joined string, for example ["RS256","ES256"]
        // becomes "RS256,ES256". A null list stays null.
        existingResource.AllowedAccessTokenSigningAlgorithms = entity.AllowedAccessTokenSigningAlgorithms != null
            ? string.Join(",", entity.AllowedAccessTokenSigningAlgorithms)
            : null;
        // A null source collection sets the navigation to null rather than to an empty list.
        existingResource.Scopes = entity.Scopes?.Select(x => new ApiResourceScope { Scope = x }).ToList();
        existingResource.Properties = entity.Properties?
            .Select(x => new ApiResourceProperty { Key = x.Key, Value = x.Value }).ToList();
        existingResource.UserClaims = entity.UserClaims?.Select(x => new ApiResourceClaim { Type = x }).ToList();
        existingResource.Secrets = entity.ApiSecrets?.Select(x => x.ToDuendeApiSecret()).ToList();
        existingResource.Updated = this.timeProvider.GetUtcNow().UtcDateTime;
        // Name lookups everywhere else join on ApiResourceName, so it and the normalized name are
        // kept in step with the new resource name.
        existingExtendedResource.ApiResourceName = entity.Name;
        existingExtendedResource.NormalizedName = this.normalizer.NormalizeName(entity.Name);
        this.context.ApiResources.Update(existingResource);
        this.context.ExtendedApiResources.Update(existingExtendedResource);

        return IdentityResult.Success;
    }

    /// <summary>
    /// Loads every resource and every extended record. Each resource is then matched to its record
    /// by a linear search of the extended list.
    /// </summary>
    public async Task<IEnumerable<ApiResource>> GetAll()
    {
        var query = this.context.ApiResources;

        var apiResources = await query.ToListAsync();
        var extendedApiResources = await this.context.ExtendedApiResources.ToListAsync();

        // This runs after the parent list is loaded. The context fills the collections of the
        // resources it already tracks, so apiResources has its children before mapping.
        await this.IncludeChildData(query);
        var results = new List<ApiResource>();

        foreach (var apiResource in apiResources)
        {
            var extendedResource = extendedApiResources.FirstOrDefault(x => x.ApiResourceName == apiResource.Name);

            if (extendedResource == null)
            {
                this.logger.LogWarning(
                    "No extended api resource found matching name {ApiResourceName}, will not be returned in the collection",
                    apiResource.Name);
                continue;
            }

            results.Add(apiResource.ToDuendeService(extendedResource));
        }

        return results;
    }

    /// <summary>
    /// Matches toMatch as a case-insensitive substring of Name or DisplayName, with results ordered
    /// by Name. A null or empty toMatch matches every resource, since every string contains "". The
    /// count returned is taken before paging.
    /// </summary>
    public async Task<(int, IEnumerable<ApiResource>)> FindResources(Pagination pagination, string? toMatch = null)
    {
        toMatch ??= "";
        toMatch = toMatch.ToLower();
        var apiResourcesQuery = this.context.ApiResources
            .Where(r => r.Name.ToLower().Contains(toMatch) || r.DisplayName.ToLower().Contains(toMatch)).OrderBy(r => r.Name);

        var apiResources = await apiResourcesQuery.ToListAsync();

        // The extended records are limited to the names of the matched resources, so the in-memory
        // lookup below only searches records that belong to them.
        var matchedNames = apiResources.Select(r => r.Name).ToList();
        var extendedApiResources = await this.context.ExtendedApiResources
            .Where(ext => matchedNames.Contains(ext.ApiResourceName))
            .ToListAsync();
        // The query is filtered, so child rows load only for the matched resources.
        await this.IncludeChildData(apiResourcesQuery);

        // The count includes resources that are skipped below for lack of an extended record. A
        // page can therefore hold fewer items than the count suggests. For example, 25 matches
        // give a count of 25, and a page of 10 still counts any skipped items.
        var count = apiResources.Count();
        // Paging is applied in memory to the full ordered list, not in the database query.
        var paginatedApiResources = pagination.ApplyPagination(apiResources);
        var results = new List<ApiResource>();

        foreach (var apiResource in paginatedApiResources)
        {
            var extendedResource = extendedApiResources.FirstOrDefault(x => x.ApiResourceName == apiResource.Name);

            if (extendedResource == null)
            {
                this.logger.LogWarning(
                    "No extended api resource found matching name {ApiResourceName}, will not be returned in the collection",
                    apiResource.Name);
                continue;
            }

            results.Add(apiResource.ToDuendeService(extendedResource));
        }

        return (count, results);
    }

    /// <summary>
    /// Looks up the extended record first and returns null if there is none. The resource row is
    /// then fetched by the same name.
    /// </summary>
    public async Task<ApiResource?> GetByApiResourceName(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            throw new ArgumentNullException(nameof(key));
        }

        var extendedApiResource = await this.context.ExtendedApiResources.FirstOrDefaultAsync(x => x.ApiResourceName == key);

        if (extendedApiResource == null)
        {
            this.logger.LogWarning("No extended api resource found matching api resource name {Key}. Returning null",
                key);
            return null;
        }

        var query = this.context.ApiResources;

        var apiResource = await query.FirstOrDefaultAsync(x => x.Name == key);

        // The query is unfiltered, so this loads the children of every resource into the context.
        // Those rows include the ones for the resource found above.
        await this.IncludeChildData(query);
        return apiResource.ToDuendeService(extendedApiResource);
    }

    /// <summary>
    /// Works like GetByApiResourceName, but starts from the extended record's Id and uses the name
    /// stored on that record.
    /// </summary>
    public async Task<ApiResource?> GetById(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        var extendedResource = await this.context.ExtendedApiResources.FirstOrDefaultAsync(x => x.Id == id);

        if (extendedResource == null)
        {
            this.logger.LogWarning("No extended api resource found matching id {Id}. Returning null", id);
            return null;
        }

        var query = this.context.ApiResources;
        var apiResource = await query.FirstOrDefaultAsync(x => x.Name == extendedResource.ApiResourceName);

        await this.IncludeChildData(query);
        return apiResource.ToDuendeService(extendedResource);
    }

    public async Task<IdentityResult> AddScope(Scope entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        // Scopes have no extended record, so only the Duende ApiScope row is staged.
        await this.context.ApiScopes.AddAsync(entity.ToDuendeEntity());

        return IdentityResult.Success;
    }

    /// <summary>
    /// Deleting an unknown name is not an error and returns Success.
    /// </summary>
    public async Task<IdentityResult> DeleteScope(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        var apiScope = await this.context.ApiScopes.FirstOrDefaultAsync(x => x.Name == name);
        if (apiScope != null)
        {
            this.context.ApiScopes.Remove(apiScope);
        }

        return IdentityResult.Success;
    }
    
    public async Task<IEnumerable<Scope>> GetScopes(string? query = null)
    {
        // AsQueryable widens the ordered query to IQueryable so the filtered query can be assigned
        // back to the same variable.
        var scopesQuery = this.context.ApiScopes.Include(x => x.UserClaims)
            .Include(x => x.Properties)
            .OrderBy(r => r.Name).AsQueryable();
        
        
        // A null or whitespace query returns all scopes ordered by name. Otherwise the filter is
        // the same case-insensitive match on Name or DisplayName used for resources.
        if (!string.IsNullOrWhiteSpace(query))
        {
            var loweredQuery = query.ToLower();
            scopesQuery = scopesQuery.Where(r => r.Name.ToLower().Contains(loweredQuery) ||
                                                r.DisplayName.ToLower().Contains(loweredQuery));
        }

        var scopes = await scopesQuery.ToListAsync();
        return scopes.Select(x => x.ToDuendeService());
    }

    public async Task<Scope?> GetByScopeName(string name)
    {
        // Unlike the other lookups, this throws ArgumentException and also rejects whitespace-only
        // names.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));
        }

        var query = this.context.ApiScopes.Include(x => x.UserClaims).Include(x => x.Properties);
        var extendedResource = await query.FirstOrDefaultAsync(x => x.Name == name);
        if (extendedResource == null)
        {
            // A missing scope is logged at information level, not as a warning, and null is
            // returned.
            this.logger.LogInformation("No api scope found matching api scope name {Name}", name);
            return null;
        }

        return extendedResource.ToDuendeService();
    }

    public async Task<IdentityResult> UpdateScope(Scope entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        // The stored claims and properties are loaded with the scope, so replacing them below
        // deletes them.
        var existingScope = await this.context.ApiScopes.Include(x => x.UserClaims).Include(x => x.Properties)
            .FirstOrDefaultAsync(x => x.Name == entity.Name);

        if (existingScope == null)
        {
            throw new InvalidOperationException(nameof(existingScope));
        }

        // The scope is tracked after the query, so these assignments are staged without a call to
        // Update.
        existingScope.Name = entity.Name;
        existingScope.DisplayName = entity.DisplayName;
        existingScope.Description = entity.Description;
        existingScope.Required = entity.Required;
        existingScope.Emphasize = entity.Emphasize;
        existingScope.ShowInDiscoveryDocument = entity.ShowInDiscoveryDocument;
        existingScope.Properties = entity.Properties?
            .Select(x => new ApiScopeProperty { Key = x.Key, Value = x.Value }).ToList();
        existingScope.UserClaims = entity.UserClaims?.Select(x => new ApiScopeClaim { Type = x }).ToList();

        return IdentityResult.Success;
    }

    #region Private

    /// <summary>
    /// Runs four separate queries. Each one loads the matching resources with one child collection,
    /// so the context fills that navigation on the resource instances it tracks. The method returns
    /// nothing, so callers only see its effect through entities tracked by this same context.
    /// </summary>
    private async Task IncludeChildData(IQueryable<global::Duende.IdentityServer.EntityFramework.Entities.ApiResource> query)
    {
        await query.Include(x => x.Scopes).LoadAsync();
        await query.Include(x => x.Secrets).LoadAsync();
        await query.Include(x => x.UserClaims).LoadAsync();
        await query.Include(x => x.Properties).LoadAsync();
    }

    #endregion
}
