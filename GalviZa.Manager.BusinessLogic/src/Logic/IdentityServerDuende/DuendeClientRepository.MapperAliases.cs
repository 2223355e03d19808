using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.BusinessLogic.Logic.Services.Clients;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading.Tasks;
using DuendeEntity = Duende.IdentityServer.EntityFramework.Entities.Client;
using DomainMapper = GalviZa.Manager.BusinessLogic.Logic.Mappers.DomainMappers;
using DuendeMapper = GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers.DuendeDomainMappers;
using DuendeServiceMapper = GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers.DuendeServiceMappers;
using static System.ArgumentNullException;
// ReSharper disable ForCanBeConvertedToForeach

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeClientRepository : IClientRepository
{
    private readonly DuendeAllConfigurationDbContext context;
    private readonly ILogger logger;
    private readonly ILookupNormalizer normalizer;
    private readonly TimeProvider timeProvider;

    public DuendeClientRepository(DuendeAllConfigurationDbContext context, ILogger logger, ILookupNormalizer normalizer, TimeProvider timeProvider)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    public async Task<IdentityResult> Add(Client entity)
    {
        ThrowIfNull(entity);

        if (entity.ClientSecrets.Any())
        {
            foreach (var secret in entity.ClientSecrets)
            {
                // Spaces are stripped from the type before hashing, e.g. "Shared Secret" becomes
                // "SharedSecret".
                var type = secret.Type.Replace(" ", "");
                // Secret values are overwritten in place on the caller's entity, so after Add that
                // entity holds the hashed values, not the plain ones.
                secret.Value = DomainMapper.HashSecret(secret.Value, type);
            }
        }

        await AddClientToContexts(entity);

        return IdentityResult.Success;
    }

    /// <summary>
    /// Adds the secrets exactly as given, for values that are already hashed; hashing them again
    /// would store a hash of a hash.
    /// </summary>
    public async Task<IdentityResult> AddWithoutHashingSecrets(Client entity)
    {
        ThrowIfNull(entity);

        await AddClientToContexts(entity);

        return IdentityResult.Success;
    }

    public Task<int> Count()
    {
        return context.Clients.CountAsync();
    }

    /// <summary>
    /// Removes whichever of the two records exist for the ClientId and reports success even when
    /// neither is found; nothing is saved until the caller saves the context.
    /// </summary>
    public async Task<IdentityResult> Delete(string id)
    {
        ThrowIfNull(id);

        var client = await context.Clients.FirstOrDefaultAsync(x => x.ClientId == id);
        if (client != null)
        {
            context.Clients.Remove(client);
        }

        var extendedClient = await context.ExtendedClients.FirstOrDefaultAsync(x => x.ClientId == id);
        if (extendedClient != null)
        {
            context.ExtendedClients.Remove(extendedClient);
        }

        return IdentityResult.Success;
    }

    public async Task<IEnumerable<Client>> GetAll(string? normalisedTerm)
    {
        var clientsQuery = context.Clients;
        // All extended clients are read into memory once, so the per-client lookup below does not
        // hit the database again for each row.
        var extendedClients = await context.ExtendedClients.ToListAsync();

        // Loads every child collection for all clients into the context up front, so the entities
        // materialised next already have their grant types, URIs, scopes, secrets, claims and
        // properties attached through change tracking.
        await AddChildRelationships(clientsQuery);

        var clients = await clientsQuery.ToListAsync();

        var result = new List<Client>();

        foreach (var client in clients)
        {
            // Matching is on ClientId; a client with no extended record is logged and left out of
            // the result instead of failing the whole call.
            var extendedClient = extendedClients.FirstOrDefault(x => x.ClientId == client.ClientId);

            if (extendedClient is null)
            {
                logger.LogWarning("No extended client found matching clientId {ClientId}. Client will not be returned in the collection", client.ClientId);
                continue;
            }

            // An empty or whitespace term returns every client that has an extended record;
            // otherwise matching is a prefix match on the normalised id or name, so the caller has
            // to pass an already normalised term.
            if (string.IsNullOrWhiteSpace(normalisedTerm)
                || extendedClient.NormalizedClientId.StartsWith(normalisedTerm)
                || extendedClient.NormalizedClientName.StartsWith(normalisedTerm))
            {
                result.Add(DuendeServiceMapper.ToDuendeService(client, extendedClient));
            }
        }

        return result;
    }

    public async Task<IEnumerable<Client>> GetAll()
    {
        var result = JoinClientsAndExtendedClients(context).ToList();

        return await ToFullClients(result).ToListAsync();
    }

    public async Task<(int Count, IEnumerable<Client> Clients)> FindClients(ClientsSearch search)
    {
        // The join is materialised here so the total count can be taken before paging and still
        // reflect every match.
        var result = JoinClientsAndExtendedClients(context, search.ToMatch).ToList();

        var count = result.Count;
        // Paging is applied in memory to the ordered list; count is the number of matches before
        // paging, not the size of the page.
        var clientsResult = search.Pagination.ApplyPagination(result);

        var clients = await ToFullClients(clientsResult).ToListAsync();

        return (count, clients);
    }

    private async IAsyncEnumerable<Client> ToFullClients(IEnumerable<LightClientJoin> lightClients)
    {
        // Child collections for every client are loaded once here, before the loop, so each
        // FirstAsync below returns a tracked entity whose collections are already filled in.
        await AddChildRelationships(context.Clients);

        foreach (var lightClientJoin in lightClients)
        {
            // FirstAsync throws if the row is missing; the inner join that produced lightClients
            // means both rows existed when the join ran.
            var client = await context.Clients.FirstAsync(x => x.ClientId == lightClientJoin.LightClient.Id);
            var extendedClient = await context.ExtendedClients.FirstAsync(x => x.ClientId == lightClientJoin.LightClient.Id);

            yield return DuendeServiceMapper.ToDuendeService(client, extendedClient);
        }
    }

    public async Task<Client?> GetByClientId(string key)
    {
        ThrowIfNull(key);

        return await GetClient(extendedClient => extendedClient.ClientId == key);
    }

    public async Task<IEnumerable<Client?>> GetClientsByIds(IEnumerable<string> clientIds)
    {
        await AddChildRelationships(context.Clients);

        // Inner join, so ids with no client or no extended record are simply absent; the result
        // can hold fewer items than clientIds, and its order is not tied to the input order.
        var q = await context.Clients.Join(context.ExtendedClients, cl => cl.ClientId, xc => xc.ClientId, (cl, xc) => new
                { cl, xc })
            .Where(h => clientIds.Contains(h.xc.ClientId))
            .Select(h => DuendeServiceMapper.ToDuendeService(h.cl, h.xc)).ToListAsync();

        return q;
    }

    public async Task<Client?> GetByIdOrClientId(string id)
    {
        ThrowIfNull(id);

        return await GetClient(extendedClient => extendedClient.Id == id || extendedClient.ClientId == id);
    }

    public async Task<Client?> GetById(string id)
    {
        ThrowIfNull(id);

        return await GetClient(extendedClient => extendedClient.Id == id);
    }

    public async Task<Client?> GetByNormalizedClientName(string normalizedClientName)
    {
        ThrowIfNull(normalizedClientName);

        return await GetClient(extendedClient => extendedClient.NormalizedClientName == normalizedClientName);
    }

    private async Task<Client?> GetClient(Expression<Func<ExtendedClient, bool>> predicate)
    {
        var extendedClient = await context.ExtendedClients.FirstOrDefaultAsync(predicate);
        if (extendedClient is null)
        {
            logger.LogInformation("No extended client found");
            return null;
        }

        // The query is kept as a variable so AddChildRelationships can load child collections for
        // this one client only.
        var clientQuery = context.Clients.Where(x => x.ClientId == extendedClient.ClientId);

        var matchingClient = await clientQuery.FirstOrDefaultAsync();
        if (matchingClient is null)
        {
            logger.LogWarning("No client found");
            return null;
        }

        // Runs after the client has been materialised; the loaded child rows attach to the tracked
        // instance, and the mapper below sees its collections filled in.
        await AddChildRelationships(clientQuery);

        return DuendeServiceMapper.ToDuendeService(matchingClient, extendedClient);
    }

    public async Task<IdentityResult> Update(Client entity)
    {
        ThrowIfNull(entity);

        var existingClient = await context.Clients.FirstOrDefaultAsync(x => x.ClientId == entity.ClientId);
        var existingExtendedClient = await context.ExtendedClients.FirstOrDefaultAsync(x => x.ClientId == entity.ClientId);

        // Both the client and its extended record must exist; an update never creates either one.
        if (existingClient is null || existingExtendedClient is null)
        {
            throw new InvalidOperationException(nameof(entity));
        }

        await AddChildRelationships(context.Clients.Where(x => x.ClientId == entity.ClientId));

        existingClient.ClientName = entity.ClientName;
        existingClient.AlwaysIncludeUserClaimsInIdToken = entity.AlwaysIncludeUserClaimsInIdToken;
        existingClient.AbsoluteRefreshTokenLifetime = entity.AbsoluteRefreshTokenLifetime;
        existingClient.AccessTokenLifetime = entity.AccessTokenLifetime;
        existingClient.AccessTokenType = (int)entity.AccessTokenType;
        existingClient.AllowAccessTokensViaBrowser = entity.AllowAccessTokensViaBrowser;
        existingClient.RequireDPoP = entity.RequireDPoP;
        existingClient.DPoPValidationMode = entity.DPoPValidationMode;
        existingClient.DPoPClockSkew = entity.DPoPClockSkew;
        existingClient.InitiateLoginUri = entity.InitiateLoginUri;
        existingClient.AllowOfflineAccess = entity.AllowOfflineAccess;
        existingClient.AllowPlainTextPkce = entity.AllowPlainTextPkce;
        existingClient.AllowRememberConsent = entity.AllowRememberConsent;
        existingClient.AlwaysSendClientClaims = entity.AlwaysSendClientClaims;
        existingClient.AuthorizationCodeLifetime = entity.AuthorizationCodeLifetime;
        existingClient.ClientClaimsPrefix = entity.ClientClaimsPrefix;
        existingClient.ClientUri = entity.ClientUri;
        existingClient.EnableLocalLogin = entity.EnableLocalLogin;
        existingClient.Enabled = entity.Enabled;
        existingClient.FrontChannelLogoutSessionRequired = entity.FrontChannelLogoutSessionRequired;
        existingClient.FrontChannelLogoutUri = entity.FrontChannelLogoutUri;
        existingClient.IdentityTokenLifetime = entity.IdentityTokenLifetime;
        existingClient.IncludeJwtId = entity.IncludeJwtId;
        existingClient.LogoUri = entity.LogoUri;
        existingClient.ProtocolType = entity.ProtocolType;
        existingClient.RefreshTokenExpiration = (int)entity.RefreshTokenExpiration;
        existingClient.RefreshTokenUsage = (int)entity.RefreshTokenUsage;
        existingClient.RequireClientSecret = entity.RequireClientSecret;
        existingClient.RequireConsent = entity.RequireConsent;
        existingClient.RequirePkce = entity.RequirePkce;
        existingClient.SlidingRefreshTokenLifetime = entity.SlidingRefreshTokenLifetime;
        existingClient.UpdateAccessTokenClaimsOnRefresh = entity.UpdateAccessTokenClaimsOnRefresh;
        existingClient.BackChannelLogoutUri = entity.BackChannelLogoutUri;
        existingClient.BackChannelLogoutSessionRequired = entity.BackChannelLogoutSessionRequired;
        existingClient.Description = entity.Description;
        existingClient.PairWiseSubjectSalt = entity.PairWiseSubjectSalt;
        existingClient.ConsentLifetime = entity.ConsentLifetime;
        existingClient.UserSsoLifetime = entity.UserSsoLifetime;
        existingClient.DeviceCodeLifetime = entity.DeviceCodeLifetime;
        existingClient.UserCodeType = entity.UserCodeType;
        // This cast throws InvalidCastException unless the entity is a DuendeClient.
        existingClient.CibaLifetime = ((DuendeClient)entity).CibaLifetime;
        existingClient.PollingInterval = ((DuendeClient)entity).PollingInterval;

        // Each child collection is replaced with freshly built entities instead of being merged
        // with the existing rows.
        existingClient.AllowedGrantTypes = entity.AllowedGrantTypes.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientGrantType { GrantType = x }).ToList();
        existingClient.RedirectUris = entity.RedirectUris.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientRedirectUri { RedirectUri = x }).ToList();
        existingClient.PostLogoutRedirectUris = entity.PostLogoutRedirectUris.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientPostLogoutRedirectUri { PostLogoutRedirectUri = x }).ToList();
        existingClient.AllowedScopes = entity.AllowedScopes.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientScope { Scope = x }).ToList();
        existingClient.AllowedCorsOrigins = entity.AllowedCorsOrigins.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientCorsOrigin { Origin = x }).ToList();
        existingClient.IdentityProviderRestrictions = entity.IdentityProviderRestrictions.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientIdPRestriction { Provider = x }).ToList();
        existingClient.Claims = entity.Claims.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientClaim { Type = x.Type, Value = x.Value }).ToList();
        existingClient.Properties = entity.Properties.Select(x => new global::Duende.IdentityServer.EntityFramework.Entities.ClientProperty { Key = x.Key, Value = x.Value }).ToList();
        // Stored as a single comma-separated string, e.g. ["RS256","ES256"] becomes "RS256,ES256".
        existingClient.AllowedIdentityTokenSigningAlgorithms = string.Join(',', entity.AllowedIdentityTokenSigningAlgorithms);
        // Secrets are stored exactly as passed in, with no hashing step like the one in Add.
        existingClient.ClientSecrets = entity.ClientSecrets.Select(x => x.ToDuendeClientSecret()).ToList();

        existingClient.RequirePushedAuthorization = entity.RequirePushedAuthorization;
        existingClient.PushedAuthorizationLifetime = entity.PushedAuthorizationLifetime;

        // Updated always comes from the injected TimeProvider in UTC, so tests can pin the time.
        existingClient.Updated = timeProvider.GetUtcNow().UtcDateTime;
        existingClient.LastAccessed = entity.LastAccessed;

        // The normalised name is recomputed from the new ClientName so that lookups by normalised
        // name keep matching after a rename.
        existingExtendedClient.NormalizedClientName = normalizer.NormalizeName(entity.ClientName);
        existingExtendedClient.Description = entity.Description;

        // Only marks both entities as modified; nothing is saved here, so the caller has to save
        // the context.
        context.Clients.Update(existingClient);
        context.ExtendedClients.Update(existingExtendedClient);

        return IdentityResult.Success;
    }

    /// <summary>
    /// A client is always added as a pair: the IdentityServer client row plus an extended row that
    /// holds the normalised values used for lookups.
    /// </summary>
    private async Task AddClientToContexts(Client entity)
    {
        var resultClient = DuendeMapper.ToDuendeEntity(entity);
        await context.Clients.AddAsync(resultClient);

        var resultExtendedClient = DomainMapper.ToExtendedClient(entity, normalizer);
        await context.ExtendedClients.AddAsync(resultExtendedClient);
    }

    /// <summary>
    /// Each Include/SelectMany pair loads one child table for the clients the query matches, and
    /// relationship fix-up attaches those rows to tracked clients. It returns nothing, so it only
    /// helps entities that are tracked by this context.
    /// </summary>
    private static async Task AddChildRelationships(IQueryable<DuendeEntity> clientsQuery)
    {
        await clientsQuery.Include(x => x.AllowedGrantTypes)
            .SelectMany(c => c.AllowedGrantTypes).LoadAsync();

        await clientsQuery.Include(x => x.RedirectUris)
            .SelectMany(c => c.RedirectUris).LoadAsync();

        await clientsQuery.Include(x => x.PostLogoutRedirectUris)
            .SelectMany(c => c.PostLogoutRedirectUris).LoadAsync();

        await clientsQuery.Include(x => x.AllowedScopes)
            .SelectMany(c => c.AllowedScopes).LoadAsync();

        await clientsQuery.Include(x => x.AllowedCorsOrigins)
            .SelectMany(c => c.AllowedCorsOrigins).LoadAsync();

        await clientsQuery.Include(x => x.IdentityProviderRestrictions)
            .SelectMany(c => c.IdentityProviderRestrictions).LoadAsync();

        await clientsQuery.Include(x => x.ClientSecrets)
            .SelectMany(c => c.ClientSecrets).LoadAsync();

        await clientsQuery.Include(x => x.Claims)
            .SelectMany(c => c.Claims).LoadAsync();

        await clientsQuery.Include(x => x.Properties)
            .SelectMany(c => c.Properties).LoadAsync();
    }

    /// <summary>
    /// Projects both tables to light shapes so the search and sort run without loading full client
    /// graphs. The result is an inner join ordered by client name, and the term filter is a prefix
    /// match on the normalised id or name.
    /// </summary>
    private static IEnumerable<LightClientJoin> JoinClientsAndExtendedClients(DuendeAllConfigurationDbContext context, string? normalisedTerm = null)
    {
        var clients = context.Clients.Select(x => new LightClient { Id = x.ClientId, Name = x.ClientName });

        var extendedClients = context.ExtendedClients.Select(x => new LightExtendedClient { Id = x.ClientId, NormId = x.NormalizedClientId, NormName = x.NormalizedClientName });

        if (!string.IsNullOrWhiteSpace(normalisedTerm))
        {
            extendedClients = extendedClients.Where(x => x.NormId.StartsWith(normalisedTerm) || x.NormName.StartsWith(normalisedTerm));
        }

        return clients.Join(extendedClients,
                c => c.Id,
                ec => ec.Id,
                (c, ec) => new { c, ec })
            .OrderBy(x => x.c.Name)
            .Select(x => new LightClientJoin { LightClient = x.c, LightExtendedClient = x.ec });
    }
}
