/*
 * Reads API scopes from a configuration database context and maps them to lightweight scope
 * models, optionally with the API resources and clients tied to each scope. GetById loads one
 * scope and then fetches its resources and clients by the scope's name, so those two helpers work
 * on names rather than ids. Resources and clients are each inner-joined with an extended table, so
 * any entry without a matching extended row is left out. The paginated variants count and page the
 * joined query in the database, while FindScopes loads every match and pages it in memory.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeScopesRepository(DuendeAllConfigurationDbContext context, ILogger logger, Microsoft.AspNetCore.Identity.ILookupNormalizer normalizer, TimeProvider timeProvider) : IScopesRepository
{
    /// <summary>
    /// Each dependency is null-checked at construction, so a missing one fails at once with
    /// ArgumentNullException instead of on first use.
    /// </summary>
    private readonly DuendeAllConfigurationDbContext context = context ?? throw new ArgumentNullException(nameof(context));
    private readonly ILogger logger = logger ?? throw new ArgumentNullException(nameof(logger));
    private readonly ILookupNormalizer normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
    private readonly TimeProvider timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));

    public async Task<IEnumerable<LightweightScope>> GetAll()
    {
        // Loads every scope row with no filter; the Select below is deferred, so mapping runs each
        // time the result is enumerated.
        var duendeScopes = await context.ApiScopes.ToListAsync();
        var scopes = duendeScopes.Select(x => x.ToDuendeScope());
        return scopes;
    }

    public async Task<(int totalRecords, IEnumerable<LightweightScope> data)> FindScopes(Pagination pagination, string? toMatch = null)
    {
        // A null filter becomes the empty string, and Contains("") matches every row, so no filter
        // returns all scopes.
        toMatch ??= "";
        // Lowercasing both the filter and the columns makes matching case-insensitive; for example
        // "Read" matches a scope named "api.read".
        toMatch = toMatch.ToLower();
        var scopesQuery = context.ApiScopes
            .Where(r => r.Name.ToLower().Contains(toMatch) ||
            r.DisplayName.ToLower().Contains(toMatch))
            .OrderBy(r => r.Name);

        // The whole filtered set is loaded, so totalRecords counts all matches before the page is
        // cut out in memory.
        var scopes = await scopesQuery.ToListAsync();
        var totalRecords = scopes.Count();

        var paginatedClients = pagination.ApplyPagination(scopes);

        var lightweightScopes = new List<LightweightScope>();

        foreach (var scope in paginatedClients)
        {
            lightweightScopes.Add(scope.ToDuendeScope());
        }
        return (totalRecords, lightweightScopes);
    }


    public async Task<LightweightScope> GetById(string id)
    {
        // The id must be non-empty and parse as an integer; "42" becomes 42, while "abc" throws
        // ArgumentException.
        ArgumentException.ThrowIfNullOrEmpty(id);
        if (!int.TryParse(id, out int parsedId))
        {
            throw new ArgumentException("The provided id is not a valid integer.", nameof(id));
        }

        // A missing row raises KeyNotFoundException instead of returning null.
        var apiScope = await context.ApiScopes
                        .SingleOrDefaultAsync(s => s.Id == parsedId) ?? throw new KeyNotFoundException($"No ApiScope found with id {id}.");
        var apiResources = await GetResourcesForScope(apiScope.Name!);
        var clients = await GetClientsForScope(apiScope.Name!);
        return apiScope.ToDuendeScope(apiResources, clients);
    }

    public async Task<List<DuendeLightweightApiResource>> GetResourcesForScope(string scopeName)
    {
        ArgumentException.ThrowIfNullOrEmpty(scopeName);
        // Keeps only resources whose scope list contains an entry equal to scopeName.
        var resourcesQuery = context.ApiResources
            .Where(ar => ar.Scopes!.Any(s => s.Scope == scopeName));
        // Inner join on resource name, so resources without an extended record are dropped from
        // the result.
        var apiResources = await resourcesQuery
            .Join(
                context.ExtendedApiResources,
                ar => ar.Name,
                ear => ear.ApiResourceName,
                (ar, ear) => new { ApiResource = ar, ExtendedApiResource = ear }
            )
            .ToListAsync();

        var resources = new List<ApiResource>();

        foreach (var res in apiResources)
        {
            resources.Add(res.ApiResource.ToDuendeService(res.ExtendedApiResource));
        }

        return resources.ToDuendeScope();
    }


    public async Task<List<DuendeLightweightClient>> GetClientsForScope(string scopeName)
    {
        ArgumentException.ThrowIfNullOrEmpty(scopeName);

        var clientsQuery = context.Clients
            .Where(c => c.AllowedScopes.Any(s => s.Scope == scopeName));

        // Inner join on ClientId, so clients lacking an extended record are excluded.
        var clientJoined = await clientsQuery
            .Join(
                context.ExtendedClients,
                c => c.ClientId,
                ec => ec.ClientId,
                (c, ec) => new { Client = c, ExtendedClient = ec }
            )
            .ToListAsync();

        List<GalviZa.Manager.BusinessLogic.Entities.Client> clients = new();

        foreach (var res in clientJoined)
        {
            clients.Add(res.Client.ToDuendeService(res.ExtendedClient));
        }

        return clients.ToDuendeScope();
    }

    public async Task<(int totalRecords, List<DuendeLightweightApiResource> data)> GetResourcesForScopePaginated(string scopeName, Pagination pagination)
    {
        ArgumentException.ThrowIfNullOrEmpty(scopeName);

        var resourcesQuery = context.ApiResources
            .Where(ar => ar.Scopes!.Any(s => s.Scope == scopeName));

        var joinedQuery = resourcesQuery
            .Join(
                context.ExtendedApiResources,
                ar => ar.Name,
                ear => ear.ApiResourceName,
                (ar, ear) => new { ApiResource = ar, ExtendedApiResource = ear }
            );

        // The count is taken on the joined query, so it matches the rows that paging can return.
        int totalRecords = await joinedQuery.CountAsync();

        // Paging is applied to the query, so only one page is fetched from the database.
        var apiResources = await pagination.ApplyPagination(joinedQuery).ToListAsync();

        var resources = new List<ApiResource>();

        foreach (var res in apiResources)
        {
            resources.Add(res.ApiResource.ToDuendeService(res.ExtendedApiResource));
        }

        return (totalRecords, resources.ToDuendeScope());
    }

    public async Task<(int totalRecords, List<DuendeLightweightClient> data)> GetClientsForScopePaginated(string scopeName, Pagination pagination)
    {
        ArgumentException.ThrowIfNullOrEmpty(scopeName);

        var clientsQuery = context.Clients
            .Where(c => c.AllowedScopes.Any(s => s.Scope == scopeName));

        var joinedQuery = clientsQuery
            .Join(
                context.ExtendedClients,
                c => c.ClientId,
                ec => ec.ClientId,
                (c, ec) => new { Client = c, ExtendedClient = ec }
            );

        // The count is taken after the join, so clients without an extended row are not counted.
        int totalRecords = await joinedQuery.CountAsync();

        var clientsJoined = await pagination.ApplyPagination(joinedQuery).ToListAsync();

        List<GalviZa.Manager.BusinessLogic.Entities.Client> clients = new();

        foreach (var res in clientsJoined)
        {
            clients.Add(res.Client.ToDuendeService(res.ExtendedClient));
        }

        return (totalRecords, clients.ToDuendeScope());
    }
}
