/*
 * Stores, looks up, searches, updates and deletes identity-server clients, each kept as a pair: a
 * Duende client row plus an extended client row sharing the same ClientId. Reads find the matching
 * rows in both sets, load the Duende client's child collections into the context, and map the pair
 * into the domain client with ToDuendeService. Writes go the other way: they add, change or remove
 * both rows on the shared DbContext. None of these methods calls SaveChanges, so changes take
 * effect only when the caller saves that context. Searches join the two sets on ClientId, so a
 * client missing either row is dropped.
 */
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.BusinessLogic.Logic.Services.Clients;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Duende.IdentityServer.EntityFramework.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Client = GalviZa.Manager.BusinessLogic.Entities.Client;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

/// <summary>
/// Implements IClientRepository over one DuendeAllConfigurationDbContext, which must be the same
/// instance for reads and the later save.
/// </summary>
public class DuendeClientRepository : IClientRepository
{
    private readonly DuendeAllConfigurationDbContext context;
    private readonly ILogger logger;
    /// <summary>
    /// Builds the NormalizedClientName stored on the extended client, both when a client is added
    /// and when it is renamed.
    /// </summary>
    private readonly ILookupNormalizer normalizer;
    /// <summary>
    /// Used only by Update to stamp the Updated time in UTC.
    /// </summary>
    private readonly TimeProvider timeProvider;

    public DuendeClientRepository(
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
    /// Hashes every secret value in place before adding, so the caller's entity holds the hashed
    /// values afterwards.
    /// </summary>
    public async Task<IdentityResult> Add(Client entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        if (entity.ClientSecrets.Any())
        {
            foreach (var clientSecret in entity.ClientSecrets)
            {
                // The type with spaces removed picks the hash, so a type of "Shared Secret" is
                // passed on as "SharedSecret".
                var sanitisedType = clientSecret.Type.Replace(" ", "");
                clientSecret.Value = DomainMappers.HashSecret(clientSecret.Value, sanitisedType);
            }
        }

        await AddClientToContexts(entity);
        return IdentityResult.Success;
    }

    /// <summary>
    /// Adds the client pair with secret values stored exactly as supplied, with no hashing.
    /// </summary>
    public async Task<IdentityResult> AddWithoutHashingSecrets(Client entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        await AddClientToContexts(entity);
        return IdentityResult.Success;
    }

    public Task<int> Count()
    {
        // Counts Duende client rows only, so a client without an extended row is still counted.
        return this.context.Clients.CountAsync();
    }

    /// <summary>
    /// Removes each half of the pair on its own, so a lone client or a lone extended row is still
    /// removed, and it returns Success even when neither exists.
    /// </summary>
    public async Task<IdentityResult> Delete(string id)
    {
        if (id == null)
        {
            throw new ArgumentNullException(nameof(id));
        }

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

    /// <summary>
    /// Filters in memory: loads all extended clients and all clients with their children, then
    /// keeps clients whose normalised id or name starts with the term, for example the term "WEB"
    /// matching the name "WEBAPP".
    /// </summary>
    public async Task<IEnumerable<Client>> GetAll(string normalisedTerm)
    {
        var clientsQuery = context.Clients;
        var extendedClients = await context.ExtendedClients.ToListAsync();

        // Loads the child collections into the tracker first, so the clients read on the next line
        // arrive with those collections filled in.
        await AddChildRelationships(clientsQuery);

        var clients = await clientsQuery.ToListAsync();
        var result = new List<Client>();

        foreach (var client in clients)
        {
            var extendedClient = extendedClients
                .FirstOrDefault(x => x.ClientId == client.ClientId);

            // A client without an extended row cannot be mapped, so it is logged and skipped
            // instead of failing the whole list.
            if (extendedClient == null)
            {
                logger.LogWarning("No extended client found matching clientId {ClientId}. Client will not be returned in the collection", client.ClientId);
                continue;
            }

            // A null, empty or whitespace term disables filtering and returns every paired client.
            if (string.IsNullOrWhiteSpace(normalisedTerm) || extendedClient.NormalizedClientId.StartsWith(normalisedTerm) ||
                extendedClient.NormalizedClientName.StartsWith(normalisedTerm))
            {
                result.Add(client.ToDuendeService(extendedClient));
            }
        }

        return result;
    }

    public async Task<IEnumerable<Client>> GetAll()
    {
        // Runs the name-ordered join to get ids, then loads each full client in that order.
        var lightClients = JoinClientsAndExtendedClients(context).ToList();
        return await ToFullClients(lightClients).ToListAsync();
    }

    public async Task<(int, IEnumerable<Client>)> FindClients(ClientsSearch search)
    {
        // The term filter is applied in the database query on the extended rows.
        var lightClients = JoinClientsAndExtendedClients(context, search.ToMatch).ToList();
        // The count is taken before paging, so with 45 matches and one page shown, the tuple still
        // carries 45 as the total.
        var count = lightClients.Count;
        lightClients = [.. search.Pagination.ApplyPagination(lightClients)];
        var result = await ToFullClients(lightClients).ToListAsync();
        return (count, result);
    }

    /// <summary>
    /// Streams full clients in the order of the light join, with two queries per client; each
    /// FirstAsync throws InvalidOperationException if a row seen in the join is no longer there.
    /// </summary>
    private async IAsyncEnumerable<Client> ToFullClients(IEnumerable<LightClientJoin> lightClients)
    {
        var clientsQuery = context.Clients;
        // Loads children for all clients once up front, so each client fetched in the loop already
        // has its collections through the tracker.
        await AddChildRelationships(clientsQuery);

        foreach (var lightClientJoin in lightClients)
        {
            var matchingClient = await clientsQuery.Where(x => x.ClientId == lightClientJoin.LightClient.Id)
                .FirstAsync();
            var extendedClient = await context.ExtendedClients.Where(xc => xc.ClientId == lightClientJoin.LightClient.Id)
                .FirstAsync();
            yield return matchingClient.ToDuendeService(extendedClient);
        }
    }

    public async Task<Client> GetByClientId(string key)
    {
        if (key == null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        return await GetClient(extendedClient => extendedClient.ClientId == key);
    }

    /// <summary>
    /// Joins clients and extended clients on ClientId and keeps the pairs whose id is in clientIds;
    /// ids with no pair are simply absent from the result.
    /// </summary>
    public async Task<IEnumerable<Client>> GetClientsByIds(IEnumerable<string> clientIds)
    {
        var clientsQuery = context.Clients;
        // Loads children for all clients, not only the requested ones, so the joined clients come
        // back with their collections attached.
        await AddChildRelationships(clientsQuery);
        var clients = await clientsQuery.Join(context.ExtendedClients, cl => cl.ClientId, xc => xc.ClientId,
            (cl, xc) => new { cl, xc }).Where(t => clientIds.Contains(t.xc.ClientId))
            .Select(t => t.cl.ToDuendeService(t.xc)).ToListAsync();
        return clients!;
    }

    public async Task<Client> GetByIdOrClientId(string id)
    {
        if (id == null)
        {
            throw new ArgumentNullException(nameof(id));
        }

        // Matches either the extended row's Id or its ClientId; if these hit different rows,
        // FirstOrDefaultAsync picks one with no set order.
        return await GetClient(extendedClient => extendedClient.Id == id || extendedClient.ClientId == id);
    }

    public async Task<Client> GetById(string id)
    {
        if (id == null)
        {
            throw new ArgumentNullException(nameof(id));
        }

        return await GetClient(extendedClient => extendedClient.Id == id);
    }

    public async Task<Client> GetByNormalizedClientName(string normalizedClientName)
    {
        if (normalizedClientName == null)
        {
            throw new ArgumentNullException(nameof(normalizedClientName));
        }

        return await GetClient(extendedClient => extendedClient.NormalizedClientName == normalizedClientName);
    }

    /// <summary>
    /// Shared lookup: the predicate picks the extended row, whose ClientId then finds the Duende
    /// client. It returns null when either side is missing, logging a missing extended row as
    /// information and a missing client as a warning.
    /// </summary>
    private async Task<Client> GetClient(System.Linq.Expressions.Expression<Func<GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ExtendedClient, bool>> predicate)
    {
        var extendedClientResult = await context.ExtendedClients
            .FirstOrDefaultAsync(predicate);

        if (extendedClientResult == null)
        {
            logger.LogInformation("No extended client found");
            return null!;
        }

        var clientQuery = context.Clients
            .Where(x => x.ClientId == extendedClientResult.ClientId);

        // The client is read before its children are loaded, so a missing client costs only this
        // one query.
        var matchingClient = await clientQuery.FirstOrDefaultAsync();

        if (matchingClient == null)
        {
            logger.LogWarning("No client found");
            return null!;
        }

        // Loading the children after the client is read still fills its collections, because both
        // go into the same tracking context and are linked by navigation fix-up.
        await AddChildRelationships(clientQuery);

        return matchingClient.ToDuendeService(extendedClientResult);
    }

    /// <summary>
    /// Copies the scalar and collection values from the domain client onto the tracked Duende
    /// client and refreshes the extended row; the caller must save afterwards.
    /// </summary>
    public async Task<IdentityResult> Update(Client entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        var existingClient = await context.Clients.FirstOrDefaultAsync(x => x.ClientId == entity.ClientId);
        var existingExtendedClient =
            await context.ExtendedClients.FirstOrDefaultAsync(x => x.ClientId == entity.ClientId);

        // Both rows must exist; a missing half throws InvalidOperationException instead of adding
        // a partial record.
        if (existingClient == null || existingExtendedClient == null)
        {
            throw new InvalidOperationException(nameof(entity));
        }

        // Loads the current child rows before the collections below are replaced, so the context
        // tracks the old rows the new lists stand in for.
        await AddChildRelationships(context.Clients.Where(x => x.ClientId == entity.ClientId));

        existingClient.ClientName = entity.ClientName;
        existingClient.AlwaysIncludeUserClaimsInIdToken = entity.AlwaysIncludeUserClaimsInIdToken;
        existingClient.AbsoluteRefreshTokenLifetime = entity.AbsoluteRefreshTokenLifetime;
        existingClient.AccessTokenLifetime = entity.AccessTokenLifetime;
        existingClient.AccessTokenType = (int)entity.AccessTokenType;
        existingClient.AllowAccessTokensViaBrowser = entity.AllowAccessTokensViaBrowser;
        existingClient.RequireDPoP = entity.RequireDPoP;
        existingClient.DPoPValidationMode = (int)entity.DPoPValidationMode;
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
        // This cast assumes the domain client is a DuendeClient; any other subtype throws
        // InvalidCastException here.
        existingClient.CibaLifetime = ((DuendeClient)entity).CibaLifetime;
        existingClient.PollingInterval = ((DuendeClient)entity).PollingInterval;
        // Each collection is replaced wholesale with new child entities built from the domain
        // values, not merged with the existing rows.
        existingClient.AllowedGrantTypes = entity.AllowedGrantTypes
            .Select(x => new ClientGrantType { GrantType = x }).ToList();
        existingClient.RedirectUris = entity.RedirectUris
            .Select(x => new ClientRedirectUri { RedirectUri = x }).ToList();
        existingClient.PostLogoutRedirectUris = entity.PostLogoutRedirectUris
            .Select(x => new ClientPostLogoutRedirectUri { PostLogoutRedirectUri = x }).ToList();
        existingClient.AllowedScopes = entity.AllowedScopes.Select(x => new ClientScope { Scope = x }).ToList();
        existingClient.AllowedCorsOrigins = entity.AllowedCorsOrigins.Select(x => new ClientCorsOrigin { Origin = x })
            .ToList();
        existingClient.IdentityProviderRestrictions = entity.IdentityProviderRestrictions
            .Select(x => new ClientIdPRestriction { Provider = x }).ToList();
        existingClient.Claims = entity.Claims
            .Select(x => new ClientClaim { Type = x.Type, Value = x.Value }).ToList();
        existingClient.Properties = entity.Properties.Select(x => new ClientProperty { Key = x.Key, Value = x.Value })
            .ToList();
        // Stored as one comma-joined string, so ["RS256", "ES256"] becomes "RS256,ES256" and an
        // empty list becomes "".
        existingClient.AllowedIdentityTokenSigningAlgorithms =
            string.Join(',', entity.AllowedIdentityTokenSigningAlgorithms);
        existingClient.ClientSecrets = entity.ClientSecrets.Select(x => DuendeDomainMappers.ToDuendeClientSecret(x)).ToList();
        existingClient.RequirePushedAuthorization = entity.RequirePushedAuthorization;
        existingClient.PushedAuthorizationLifetime = entity.PushedAuthorizationLifetime;
        existingClient.CoordinateLifetimeWithUserSession = entity.CoordinateLifetimeWithUserSession;
        // Updated comes from the injected TimeProvider, while LastAccessed is taken as supplied.
        existingClient.Updated = timeProvider.GetUtcNow().UtcDateTime;
        existingClient.LastAccessed = entity.LastAccessed;

        // The normalised name is recomputed so that name searches and GetByNormalizedClientName
        // find the renamed client; the ClientId and its normalised form are not changed here.
        existingExtendedClient.NormalizedClientName = normalizer.NormalizeName(entity.ClientName);

        existingExtendedClient.Description = entity.Description;

        context.Clients.Update(existingClient);
        context.ExtendedClients.Update(existingExtendedClient);

        return IdentityResult.Success;
    }

    /// <summary>
    /// Both rows are only added to the context here; they are stored together when the context is
    /// saved.
    /// </summary>
    private async Task AddClientToContexts(Client entity)
    {
        var convertedClient = entity.ToDuendeEntity();
        await context.Clients.AddAsync(convertedClient);

        // The extended row gets its normalised id and name from the injected normalizer at
        // creation.
        var convertedExtendedClient = DomainMappers.ToExtendedClient(entity, normalizer);
        await context.ExtendedClients.AddAsync(convertedExtendedClient);
    }

    /// <summary>
    /// Each statement loads one child collection for the clients the query matches into the change
    /// tracker. Tracked clients read from the same context then have those collections filled in by
    /// navigation fix-up, so callers must read clients through that context.
    /// </summary>
    private static async Task AddChildRelationships(IQueryable<global::Duende.IdentityServer.EntityFramework.Entities.Client> clientsQuery)
    {
        await clientsQuery.Include(x => x.AllowedGrantTypes).SelectMany(c => c.AllowedGrantTypes).LoadAsync();
        await clientsQuery.Include(x => x.RedirectUris).SelectMany(c => c.RedirectUris).LoadAsync();
        await clientsQuery.Include(x => x.PostLogoutRedirectUris).SelectMany(c => c.PostLogoutRedirectUris)
            .LoadAsync();
        await clientsQuery.Include(x => x.AllowedScopes).SelectMany(c => c.AllowedScopes).LoadAsync();
        await clientsQuery.Include(x => x.AllowedCorsOrigins).SelectMany(c => c.AllowedCorsOrigins).LoadAsync();
        await clientsQuery.Include(x => x.IdentityProviderRestrictions).SelectMany(c => c.IdentityProviderRestrictions)
            .LoadAsync();
        await clientsQuery.Include(x => x.ClientSecrets).SelectMany(c => c.ClientSecrets).LoadAsync();
        await clientsQuery.Include(x => x.Claims).SelectMany(c => c.Claims).LoadAsync();
        await clientsQuery.Include(x => x.Properties).SelectMany(c => c.Properties).LoadAsync();
    }

    /// <summary>
    /// Builds a lightweight query of client id and name joined to the extended row's normalised id
    /// and name. It is an inner join, so only complete pairs appear, ordered by client name.
    /// </summary>
    private static IEnumerable<LightClientJoin> JoinClientsAndExtendedClients(DuendeAllConfigurationDbContext context, string? normalisedTerm = null)
    {
        var clients = (from x in context.Clients
            select new LightClient
            {
                Id = x.ClientId,
                Name = x.ClientName
            });

        var extendedClients = (from x in context.ExtendedClients
            select new LightExtendedClient
            {
                Id = x.ClientId,
                NormId = x.NormalizedClientId,
                NormName = x.NormalizedClientName
            });

        // Filtering on the extended side narrows the join; a blank term leaves every pair in.
        if (!string.IsNullOrWhiteSpace(normalisedTerm))
        {
            extendedClients = extendedClients.Where(x =>
                x.NormId.StartsWith(normalisedTerm) ||
                x.NormName.StartsWith(normalisedTerm));
        }

        var joined = clients.Join(extendedClients, c => c.Id, ec => ec.Id, (c, ec) => new { c, ec })
            .OrderBy(x => x.c.Name);
            
        // The query is deferred; it runs only when the caller enumerates it, as both callers do
        // with ToList.
        return joined.Select(x => new LightClientJoin
            {
                LightClient = x.c,
                LightExtendedClient = x.ec
            }
        );
    }
}
