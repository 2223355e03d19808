/*
 * Stores and reads OAuth client definitions kept as two rows per client in one database context:
 * an IdentityServer client entity and an ExtendedClient row that holds normalized ID and name for
 * lookups and search. Writes add, update or remove both rows together on the shared context and
 * never call SaveChanges, so the caller decides when they persist. Reads find the match through
 * the extended rows or a join on ClientId, bring in the client's child collections with
 * AddChildRelationships, and merge both rows into one service-level Client via
 * ToIdentityServerService. A client that lacks its extended row is left out of most results.
 */
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerMappers;
using GalviZa.Manager.BusinessLogic.Logic.Services.Clients;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using IdentityServer4.EntityFramework.Entities;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ExtendedClient = GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ExtendedClient;
using Client = GalviZa.Manager.BusinessLogic.Entities.Services.Client;
using Secret = GalviZa.Manager.BusinessLogic.Entities.Services.Secret;
using ClientEntity = IdentityServer4.EntityFramework.Entities.Client;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
	public class IdentityServerClientRepository : IClientRepository
	{
		/// <summary>
		/// Every method reads and writes through this one context, so child rows loaded by one
		/// query become visible on tracked client entities used by the next.
		/// </summary>
		private readonly IdentityServerAllConfigurationDbContext context;
		private readonly ILogger logger;
		/// <summary>
		/// Makes the NormalizedClientName stored on the extended row, both when a client is added
		/// and when it is updated.
		/// </summary>
		private readonly ILookupNormalizer normalizer;
		/// <summary>
		/// Read only by Update, to set the Updated timestamp in UTC.
		/// </summary>
		private readonly ISystemClock systemClock;

		public IdentityServerClientRepository(IdentityServerAllConfigurationDbContext context, ILogger logger, ILookupNormalizer normalizer, ISystemClock systemClock)
		{
			this.context = context ?? throw new ArgumentNullException(nameof(context));
			this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
			this.normalizer = normalizer ?? throw new ArgumentException(nameof(normalizer));
			this.systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
		}

		/// <summary>
		/// Hashes each secret's value in place before staging the client, so the caller's Secret
		/// objects hold the hashed value afterwards.
		/// </summary>
		public async Task<IdentityResult> Add(Client entity)
		{
			if (entity == null) throw new ArgumentNullException(nameof(entity));

			// add secret(s)
			if (entity.ClientSecrets.Any())
			{
				foreach (Secret secret in entity.ClientSecrets)
				{
					// Spaces are stripped from the type name before it is passed to the hasher, so
					// a type written as "Shared Secret" is passed as "SharedSecret".
					string secretType = secret.Type.Replace(" ", "");
					secret.Value = DomainMappers.HashSecret(secret.Value, secretType);
				}
			}

			await AddClientToContexts(entity);

			return IdentityResult.Success;
		}

		/// <summary>
		/// Stages the client with its secret values exactly as given, for callers whose secrets are
		/// already hashed.
		/// </summary>
		public async Task<IdentityResult> AddWithoutHashingSecrets(Client entity)
		{
			if (entity == null) throw new ArgumentNullException(nameof(entity));

			await AddClientToContexts(entity);

			return IdentityResult.Success;
		}

		/// <summary>
		/// Counts only the base client rows, so clients without an extended row are included in
		/// this number but left out of most reads.
		/// </summary>
		public Task<int> Count() => context.Clients.CountAsync();

		/// <summary>
		/// Removes the base and extended rows independently, so an ID that matches only one of them
		/// still succeeds; an ID that matches neither returns Success as well. No save happens
		/// here, so the removals stay tracked in the context.
		/// </summary>
		public async Task<IdentityResult> Delete(string id)
		{
			if (id == null) throw new ArgumentNullException(nameof(id));

			var matchingClient = await context.Clients.FirstOrDefaultAsync(x => x.ClientId == id);

			if (matchingClient != null)
			{
				context.Clients.Remove(matchingClient);
			}

			var extendedClient = await context.ExtendedClients.FirstOrDefaultAsync(x => x.ClientId == id);

			if (extendedClient != null)
			{
				context.ExtendedClients.Remove(extendedClient);
			}

			return IdentityResult.Success;
		}

		/// <summary>
		/// Loads every extended row and every client with its children into memory, then filters
		/// there. A blank term returns all clients that have an extended row; otherwise a client is
		/// kept when its normalized ID or name starts with the term.
		/// </summary>
		public async Task<IEnumerable<Client>> GetAll(string normalisedTerm)
		{
			var clientsQuery = context.Clients;

			// start with extended clients
			var extendedClients = await context.ExtendedClients.ToListAsync();

			// then add child relationships to clients
			await AddChildRelationships(clientsQuery);
			var matchingClients = await clientsQuery.ToListAsync();

			// then match based on extended clients
			var returnClients = new List<Client>();

			foreach (ClientEntity client in matchingClients)
			{
				var extendedClient = extendedClients.FirstOrDefault(x => x.ClientId == client.ClientId);
				if (extendedClient == null)
				{
					// A base client with no extended row is logged and skipped rather than failing
					// the whole list.
					logger.LogWarning($"No extended client found matching clientId {client.ClientId}. Client {client.ClientId} will not be returned in the collection");
					continue;
				}
				if (string.IsNullOrWhiteSpace(normalisedTerm) || extendedClient.NormalizedClientId.StartsWith(normalisedTerm) || extendedClient.NormalizedClientName.StartsWith(normalisedTerm))
				{
					returnClients.Add(client.ToIdentityServerService(extendedClient));
				}
			}

			return returnClients;
		}

		public async Task<IEnumerable<Client>> GetAll()
		{
			// The join is already ordered by client name, so the full clients come back in name
			// order.
			var joined = JoinClientsAndExtendedClients(context);

			return await ToFullClients(joined).ToListAsync();
		}

		/// <summary>
		/// Returns the total number of matches before paging together with one page of full
		/// clients.
		/// </summary>
		public async Task<(int, IEnumerable<Client>)> FindClients(ClientsSearch search)
		{
			var joined = JoinClientsAndExtendedClients(context, search.ToMatch);

			var paged = search.Pagination.ApplyPagination(joined).ToList();
			// The join result is an in-memory sequence, so counting it here does not query the
			// database again and gives the unpaged total.
			var returnValueCount = joined.Count();
			var returnValues = await ToFullClients(paged).ToListAsync();

			return (returnValueCount, returnValues);
		}

		/// <summary>
		/// Loads the child collections of all clients once, then fetches each requested client and
		/// its extended row. FirstAsync throws when either row is missing for a join entry.
		/// </summary>
		public async IAsyncEnumerable<Client> ToFullClients(IEnumerable<LightClientJoin> lightClients)
		{
			// After this, each client tracked by the context already has its collections filled,
			// so the per-client lookups below return complete entities.
			await AddChildRelationships(context.Clients);

			foreach (var lightClientJoin in lightClients)
			{
				var client = await context.Clients
					.FirstAsync(x => x.ClientId == lightClientJoin.LightClient.Id);
				var extClient = await context.ExtendedClients
					.FirstAsync(xc => xc.ClientId == lightClientJoin.LightClient.Id);

				yield return client.ToIdentityServerService(extClient);
			}
		}

		public async Task<Client> GetByClientId(string key)
		{
			if (key == null) throw new ArgumentNullException(nameof(key));

			return await GetClient(extendedClient => extendedClient.ClientId == key);
		}

		/// <summary>
		/// Inner-joins clients to extended rows and keeps those whose ClientId is in the given
		/// list. IDs with no match, or with only one of the two rows, are silently absent from the
		/// result.
		/// </summary>
		public async Task<IEnumerable<Client>> GetClientsByIds(IEnumerable<string> clientIds)
		{
			var clientsQuery = context.Clients;
			// The children must be in the context before the join runs so the mapped clients carry
			// full collections.
			await AddChildRelationships(clientsQuery);

			var matchingClients = await clientsQuery
				.Join(context.ExtendedClients, cl => cl.ClientId, xc => xc.ClientId, (cl, xc) => new { cl, xc })
				.Where(x => clientIds.Contains(x.xc.ClientId))
				.Select(x => x.cl.ToIdentityServerService(x.xc))
				.ToListAsync();

			return matchingClients;
		}

		/// <summary>
		/// Matches either the extended row's own Id or its ClientId and returns the first hit. If
		/// one client's Id equals another client's ClientId, which of them comes back depends on
		/// query order.
		/// </summary>
		public async Task<Client> GetByIdOrClientId(string id)
		{
			if (id == null) throw new ArgumentNullException(nameof(id));

			return await GetClient(extendedClient => extendedClient.Id == id || extendedClient.ClientId == id);
		}

		public async Task<Client> GetById(string id)
		{
			if (id == null) throw new ArgumentNullException(nameof(id));

			return await GetClient(extendedClient => extendedClient.Id == id);
		}

		public async Task<Client> GetByNormalizedClientName(string normalizedClientName)
		{
			if (normalizedClientName == null) throw new ArgumentNullException(nameof(normalizedClientName));

			return await GetClient(extendedClient => extendedClient.NormalizedClientName == normalizedClientName);
		}

		/// <summary>
		/// The query used for all get methods
		/// </summary>
		private async Task<Client> GetClient(Expression<Func<ExtendedClient, bool>> predicate)
		{
			var extendedClient = await context.ExtendedClients.FirstOrDefaultAsync(predicate);
			if (extendedClient == null)
			{
				logger.LogInformation("No extended client found");
				return null;
			}

			// find the client that matches the extended client
			var clientQuery = context.Clients.Where(x => x.ClientId == extendedClient.ClientId);
			var matchingClient = await clientQuery.FirstOrDefaultAsync();

			if (matchingClient == null)
			{
				logger.LogWarning("No client found");
				return null;
			}

			// add child relationships to the client
			await AddChildRelationships(clientQuery);

			return matchingClient.ToIdentityServerService(extendedClient);
		}

		/// <summary>
		/// Overwrites every scalar setting and replaces every child collection with the values from
		/// the given entity. It throws InvalidOperationException when the client or its extended
		/// row does not exist.
		/// </summary>
		public async Task<IdentityResult> Update(Client entity)
		{
			if (entity == null) throw new ArgumentNullException(nameof(entity));

			var existingClient = await context.Clients.FirstOrDefaultAsync(x => x.ClientId == entity.ClientId);
			var existingExtendedClient = await context.ExtendedClients.FirstOrDefaultAsync(x => x.ClientId == entity.ClientId);

			if (existingClient == null || existingExtendedClient == null) throw new InvalidOperationException(nameof(entity));

			// Load the existing child rows so that replacing the collections removes them.
			await AddChildRelationships(context.Clients.Where(x => x.ClientId == entity.ClientId));

			existingClient.ClientName = entity.ClientName;
			existingClient.AlwaysIncludeUserClaimsInIdToken = entity.AlwaysIncludeUserClaimsInIdToken;
			existingClient.AbsoluteRefreshTokenLifetime = entity.AbsoluteRefreshTokenLifetime;
			existingClient.AccessTokenLifetime = entity.AccessTokenLifetime;
			// The enum settings are stored as their integer values on the entity.
			existingClient.AccessTokenType = (int)entity.AccessTokenType;
			existingClient.AllowAccessTokensViaBrowser = entity.AllowAccessTokensViaBrowser;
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
			existingClient.LastAccessed = entity.LastAccessed;
			existingClient.DeviceCodeLifetime = entity.DeviceCodeLifetime;
			existingClient.UserCodeType = entity.UserCodeType;
			existingClient.AllowedGrantTypes = entity.AllowedGrantTypes.Select(x => new ClientGrantType { GrantType = x }).ToList();
			existingClient.RedirectUris = entity.RedirectUris.Select(x => new ClientRedirectUri { RedirectUri = x }).ToList();
			existingClient.PostLogoutRedirectUris = entity.PostLogoutRedirectUris.Select(x => new ClientPostLogoutRedirectUri { PostLogoutRedirectUri = x }).ToList();
			existingClient.AllowedScopes = entity.AllowedScopes.Select(x => new ClientScope { Scope = x }).ToList();
			existingClient.AllowedCorsOrigins = entity.AllowedCorsOrigins.Select(x => new ClientCorsOrigin { Origin = x }).ToList();
			existingClient.IdentityProviderRestrictions = entity.IdentityProviderRestrictions.Select(x => new ClientIdPRestriction { Provider = x }).ToList();
			existingClient.Claims = entity.Claims.Select(x => new ClientClaim { Type = x.Type, Value = x.Value }).ToList();
			existingClient.Properties = entity.Properties.Select(x => new ClientProperty { Key = x.Key, Value = x.Value }).ToList();
			// The algorithm list is stored as one comma-separated string, so ["RS256", "ES256"]
			// becomes "RS256,ES256".
			existingClient.AllowedIdentityTokenSigningAlgorithms = string.Join(',', entity.AllowedIdentityTokenSigningAlgorithms);

			// Unlike Add, this maps the secrets as given without hashing them, so values supplied
			// here must already be in stored form.
			existingClient.ClientSecrets = entity.ClientSecrets.Select(x => x.ToIdentityServerClientSecret()).ToList();
			existingClient.Updated = systemClock.UtcNow.DateTime;

			// Only the name and description of the extended row are refreshed; the stored
			// normalized ClientId is left unchanged.
			existingExtendedClient.NormalizedClientName = normalizer.NormalizeName(entity.ClientName);
			existingExtendedClient.Description = entity.Description;

			context.Clients.Update(existingClient);
			context.ExtendedClients.Update(existingExtendedClient);

			return IdentityResult.Success;
		}

		/// <summary>
		/// Stages the base entity and its extended row in the same context, so a single save later
		/// writes both.
		/// </summary>
		private async Task AddClientToContexts(Client entity)
		{
			var clientEntity = entity.ToIdentityServerEntity();

			await context.Clients.AddAsync(clientEntity);

			var extendedClientEntity = entity.ToExtendedClient(normalizer);
			await context.ExtendedClients.AddAsync(extendedClientEntity);
		}

		/// <summary>
		/// Runs one query per child collection. Each query selects the child rows of the clients in
		/// the given query, and LoadAsync brings them into the context, where they attach to the
		/// tracked clients' navigation properties. The caller scopes the load by passing a query
		/// for one client or for all clients.
		/// </summary>
		private static async Task AddChildRelationships(IQueryable<ClientEntity> clientsQuery)
		{
			await clientsQuery
				.Include(x => x.AllowedGrantTypes)
				.SelectMany(c => c.AllowedGrantTypes)
				.LoadAsync();

			await clientsQuery
				.Include(x => x.RedirectUris)
				.SelectMany(c => c.RedirectUris)
				.LoadAsync();

			await clientsQuery
				.Include(x => x.PostLogoutRedirectUris)
				.SelectMany(c => c.PostLogoutRedirectUris)
				.LoadAsync();

			await clientsQuery
				.Include(x => x.AllowedScopes)
				.SelectMany(c => c.AllowedScopes)
				.LoadAsync();

			await clientsQuery
				.Include(x => x.AllowedCorsOrigins)
				.SelectMany(c => c.AllowedCorsOrigins)
				.LoadAsync();

			await clientsQuery
				.Include(x => x.IdentityProviderRestrictions)
				.SelectMany(c => c.IdentityProviderRestrictions)
				.LoadAsync();

			await clientsQuery
				.Include(x => x.ClientSecrets)
				.SelectMany(c => c.ClientSecrets)
				.LoadAsync();

			await clientsQuery
				.Include(x => x.Claims)
				.SelectMany(c => c.Claims)
				.LoadAsync();

			await clientsQuery
				.Include(x => x.Properties)
				.SelectMany(c => c.Properties)
				.LoadAsync();
		}

		/// <summary>
		/// Projects both tables to light ID and name records, applies the prefix filter in the
		/// database when a term is given, then materializes both lists and joins them in memory.
		/// </summary>
		private static IEnumerable<LightClientJoin> JoinClientsAndExtendedClients(IdentityServerAllConfigurationDbContext context, string normalisedTerm = null)
		{
			var baseClients = context.Clients
				.Select(x => new LightClient{Id = x.ClientId, Name = x.ClientName});
			var extendedClients = context.ExtendedClients
				.Select(x => new LightExtendedClient{Id = x.ClientId, NormId = x.NormalizedClientId, NormName = x.NormalizedClientName});

			if (!string.IsNullOrWhiteSpace(normalisedTerm))
			{
				extendedClients = extendedClients.Where(x => x.NormId.StartsWith(normalisedTerm) || x.NormName.StartsWith(normalisedTerm));
			}

			// An inner join on client ID drops clients whose extended row is missing or filtered
			// out. The rest are ordered by client name.
			return baseClients.ToList().Join(extendedClients.ToList(), 
				c => c.Id, 
				ec => ec.Id, 
				(c, ec) => new { c, ec }).OrderBy(a => a.c.Name).Select(a => new LightClientJoin
			{
				LightClient = a.c,
				LightExtendedClient = a.ec
			});
		}
	}
}
