/*
 * Reads API scope configuration from a Duende IdentityServer Entity Framework context and maps it
 * to lightweight scope models. Listing and searching load ApiScopes rows and map each one. GetById
 * resolves one scope by numeric id, then attaches the API resources and clients that reference it
 * by scope name. Those lookups inner-join the IdentityServer tables with their extended tables on
 * resource name or client id. The paginated variants count the joined query in the database and
 * then fetch only the requested page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using Microsoft.EntityFrameworkCore;

public class DuendeScopesRepository : IScopesRepository
{
    private readonly DuendeAllConfigurationDbContext context;
    private readonly ILogger logger;
    private readonly ILookupNormalizer normalizer;
    private readonly TimeProvider timeProvider;

    /// <summary>
    /// Every dependency is required; a null argument throws ArgumentNullException as soon as the
    /// repository is built.
    /// </summary>
    public DuendeScopesRepository(DuendeAllConfigurationDbContext context, ILogger logger, ILookupNormalizer normalizer, TimeProvider timeProvider)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    public async Task<IEnumerable<LightweightScope>> GetAll()
    {
        // Loads every scope row into memory. The Select is deferred, so mapping runs each time the
        // caller enumerates the result.
        return (await this.context.ApiScopes.ToListAsync()).Select((x) => x.ToDuendeScope());
    }

    public async Task<(int, IEnumerable<LightweightScope>)> FindScopes(Pagination pagination, string? toMatch = null)
    {
        // A null filter becomes empty, and Contains("") matches every name, so no text filter is
        // applied.
        if (toMatch == null)
        {
            toMatch = "";
        }

        // Both the filter and the columns are lowercased, so matching ignores case; "Read" finds a
        // scope named "api.READ".
        toMatch = toMatch.ToLower();
        // Filtering and ordering run in the database, but all matches are loaded before paging.
        // For example, 25 matches shown 10 per page return a count of 25 with at most 10 mapped
        // scopes.
        var scopes = await this.context.ApiScopes
            .Where(r => r.Name.ToLower().Contains(toMatch) || r.DisplayName.ToLower().Contains(toMatch))
            .OrderBy((r) => r.Name)
            .ToListAsync();

        var totalCount = scopes.Count();
        var paginatedScopes = pagination.ApplyPagination(scopes);
        var resultScope = new List<LightweightScope>();

        foreach (var x in paginatedScopes)
        {
            resultScope.Add(x.ToDuendeScope());
        }

        return (totalCount, resultScope);
    }

    public async Task<LightweightScope> GetById(string id)
    {
        // The id arrives as text. Null or empty throws here, and a value such as "12a" fails the
        // integer parse below.
        ArgumentException.ThrowIfNullOrEmpty(id);
        int parsedId;

        if (!int.TryParse(id, out parsedId))
        {
            throw new ArgumentException("The provided id is not a valid integer.", nameof(id));
        }

        // SingleOrDefaultAsync throws if more than one row shares the id; no row leads to
        // KeyNotFoundException.
        var curApiScope = await this.context.ApiScopes.SingleOrDefaultAsync(s => s.Id == parsedId);

        if (curApiScope == null)
        {
            throw new KeyNotFoundException("No ApiScope found with id " + id + ".");
        }

        // Related resources and clients are matched on the scope's Name, not its numeric id. The
        // two queries are awaited one after the other because they share one DbContext, which does
        // not allow concurrent operations.
        var resources = await this.GetResourcesForScope(curApiScope.Name);
        var clients = await this.GetClientsForScope(curApiScope.Name);
        return curApiScope.ToDuendeScope(resources, clients);
    }

    public async Task<List<DuendeLightweightApiResource>> GetResourcesForScope(string scopeName)
    {
        ArgumentException.ThrowIfNullOrEmpty(scopeName);
        // This is an inner join, so an API resource with no extended row is left out. A resource
        // with several extended rows of the same name appears once per row.
        var query =
            from ar in this.context.ApiResources
            where ar.Scopes.Any(s => s.Scope == scopeName)
            join ear in this.context.ExtendedApiResources
                on ar.Name equals ear.ApiResourceName
            select new { ApiResource = ar, ExtendedApiResource = ear };

        var resultList = await query.ToListAsync();
        var apiResources = new List<GalviZa.Manager.BusinessLogic.Entities.Services.ApiResource>();

        foreach (var item in resultList)
        {
            apiResources.Add(item.ApiResource.ToDuendeService(item.ExtendedApiResource));
        }

        // Converts the service-level resources into the lightweight shape used inside a scope.
        return apiResources.ToDuendeScope();
    }

    public async Task<List<DuendeLightweightClient>> GetClientsForScope(string scopeName)
    {
        ArgumentException.ThrowIfNullOrEmpty(scopeName);

        // Same inner-join rule as for resources: clients need a matching extended row by ClientId
        // to be returned.
        var query =
            from c in this.context.Clients
            where c.AllowedScopes.Any(s => s.Scope == scopeName)
            join ec in this.context.ExtendedClients
                on c.ClientId equals ec.ClientId
            select new { Client = c, ExtendedClient = ec };

        var resultList = await query.ToListAsync();
        var clients = new List<GalviZa.Manager.BusinessLogic.Entities.Services.Client>();

        foreach (var item in resultList)
        {
            clients.Add(item.Client.ToDuendeService(item.ExtendedClient));
        }

        return clients.ToDuendeScope();
    }

    public async Task<(int, List<DuendeLightweightApiResource>)> GetResourcesForScopePaginated(string scopeName, Pagination pagination)
    {
        ArgumentException.ThrowIfNullOrEmpty(scopeName);

        var query =
            from ar in this.context.ApiResources
            where ar.Scopes.Any(s => s.Scope == scopeName)
            join ear in this.context.ExtendedApiResources
                on ar.Name equals ear.ApiResourceName
            select new { ApiResource = ar, ExtendedApiResource = ear };

        // The count runs on the full joined query before paging, so it reports every match. Paging
        // is applied to the IQueryable, so only the requested page is fetched.
        var totalCount = await query.CountAsync();
        var paginatedResult = pagination.ApplyPagination(query);
        var resultList = await paginatedResult.ToListAsync();
        var apiResources = new List<GalviZa.Manager.BusinessLogic.Entities.Services.ApiResource>();

        foreach (var item in resultList)
        {
            apiResources.Add(item.ApiResource.ToDuendeService(item.ExtendedApiResource));
        }

        return (totalCount, apiResources.ToDuendeScope());
    }

    public async Task<(int, List<DuendeLightweightClient>)> GetClientsForScopePaginated(string scopeName, Pagination pagination)
    {
        ArgumentException.ThrowIfNullOrEmpty(scopeName);

        var query =
            from c in this.context.Clients
            where c.AllowedScopes.Any(s => s.Scope == scopeName)
            join ec in this.context.ExtendedClients
                on c.ClientId equals ec.ClientId
            select new { Client = c, ExtendedClient = ec };

        // As for resources, the total comes from the unpaged join, and only the page rows are
        // loaded and mapped.
        var totalCount = await query.CountAsync();
        var paginatedResult = pagination.ApplyPagination(query);
        var resultList = await paginatedResult.ToListAsync();
        var clients = new List<GalviZa.Manager.BusinessLogic.Entities.Services.Client>();

        foreach (var item in resultList)
        {
            clients.Add(item.Client.ToDuendeService(item.ExtendedClient));
        }

        return (totalCount, clients.ToDuendeScope());
    }
}
