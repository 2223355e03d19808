/*
 * Exposes Duende IdentityServer client entities stored in AllConfigurationDbContext through the
 * generic repository interface, keyed by the client id string. Add, Delete and Update only stage
 * changes in the context's change tracker and return success at once, so nothing reaches the
 * database until the caller saves the shared context. The two read methods first load the client
 * rows, then run one query per child collection through AddChildRelationships so the context links
 * those children onto the clients. Finally CheckNavigationProperties swaps any null collection for
 * an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using System;
using Client = Duende.IdentityServer.EntityFramework.Entities.Client;
using ClientGrantType = Duende.IdentityServer.EntityFramework.Entities.ClientGrantType;
using ClientRedirectUri = Duende.IdentityServer.EntityFramework.Entities.ClientRedirectUri;
using ClientPostLogoutRedirectUri = Duende.IdentityServer.EntityFramework.Entities.ClientPostLogoutRedirectUri;
using ClientScopes = Duende.IdentityServer.EntityFramework.Entities.ClientScope;
using ClientCorsOrigin = Duende.IdentityServer.EntityFramework.Entities.ClientCorsOrigin;
using ClientIdPRestriction = Duende.IdentityServer.EntityFramework.Entities.ClientIdPRestriction;
using ClientSecret = Duende.IdentityServer.EntityFramework.Entities.ClientSecret;
using ClientClaim = Duende.IdentityServer.EntityFramework.Entities.ClientClaim;
using ClientProperty = Duende.IdentityServer.EntityFramework.Entities.ClientProperty;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    public class ClientRepository : IRepository<Client, string>
    {
        /// <summary>
        /// Every staged Add, Delete or Update stays in this context until whoever owns it saves
        /// changes.
        /// </summary>
        private readonly AllConfigurationDbContext context;

        public ClientRepository(AllConfigurationDbContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Success is reported before any database write, so constraint failures only surface when
        /// the context is saved.
        /// </summary>
        public Task<IdentityResult> Add(Client entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            context.Clients.Add(entity);

            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Counted by the database without loading any client rows.
        /// </summary>
        public Task<int> Count()
        {
            return context.Clients.CountAsync();
        }

        public Task<IdentityResult> Delete(Client entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            context.Clients.Remove(entity);

            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Runs ten queries in total: one for the clients and one per child collection. It relies
        /// on the context tracking the loaded clients so that child rows from the later queries are
        /// attached to them.
        /// </summary>
        public async Task<IEnumerable<Client>> GetAll()
        {
            var clientsQuery = context.Clients;
            var clients = await clientsQuery.ToListAsync();
            // The query is passed rather than the list, so each child load covers the same set of
            // clients.
            await AddChildRelationships(clientsQuery);
            // Any collection still null after linking becomes an empty list, so callers can
            // enumerate every collection without null checks.
            CheckNavigationProperties(clients);
            return clients;
        }

        private void CheckNavigationProperties(List<Client> clientList)
        {
            foreach (var client in clientList)
            {
                CheckNavigationProperties(client);
            }
        }

        /// <summary>
        /// A null client, as GetByKey returns when there is no match, is left alone. Each ??= only
        /// fills a collection that is null, so loaded children are kept.
        /// </summary>
        private void CheckNavigationProperties(Client client)
        {
            if (client == null)
            {
                return;
            }

            client.AllowedGrantTypes ??= new List<ClientGrantType>();
            client.RedirectUris ??= new List<ClientRedirectUri>();
            client.PostLogoutRedirectUris ??= new List<ClientPostLogoutRedirectUri>();
            client.AllowedScopes ??= new List<ClientScopes>();
            client.AllowedCorsOrigins ??= new List<ClientCorsOrigin>();
            client.IdentityProviderRestrictions ??= new List<ClientIdPRestriction>();
            client.ClientSecrets ??= new List<ClientSecret>();
            client.Claims ??= new List<ClientClaim>();
            client.Properties ??= new List<ClientProperty>();

        }

        /// <summary>
        /// Issues nine queries, each returning the child rows of the clients matched by
        /// clientsQuery. LoadAsync keeps no results, so the children reach the clients only through
        /// the context's relationship fix-up on tracked entities. A new navigation collection on
        /// the client needs a line here and a matching line in CheckNavigationProperties.
        /// </summary>
        private static async Task AddChildRelationships(IQueryable<Client> clientsQuery)
        {
            await clientsQuery.Include(x => x.AllowedGrantTypes).SelectMany(c => c.AllowedGrantTypes).LoadAsync();
            await clientsQuery.Include(x => x.RedirectUris).SelectMany(c => c.RedirectUris).LoadAsync();
            await clientsQuery.Include(x => x.PostLogoutRedirectUris).SelectMany(c => c.PostLogoutRedirectUris).LoadAsync();
            await clientsQuery.Include(x => x.AllowedScopes).SelectMany(c => c.AllowedScopes).LoadAsync();
            await clientsQuery.Include(x => x.AllowedCorsOrigins).SelectMany(c => c.AllowedCorsOrigins).LoadAsync();
            await clientsQuery.Include(x => x.IdentityProviderRestrictions).SelectMany(c => c.IdentityProviderRestrictions).LoadAsync();
            await clientsQuery.Include(x => x.ClientSecrets).SelectMany(c => c.ClientSecrets).LoadAsync();
            await clientsQuery.Include(x => x.Claims).SelectMany(c => c.Claims).LoadAsync();
            await clientsQuery.Include(x => x.Properties).SelectMany(c => c.Properties).LoadAsync();
        }

        public async Task<Client> GetByKey(string key)
        {
            // The query is kept so that the child loads below use the same ClientId filter.
            var clientQuery = context.Clients!.Where(x => x.ClientId == key);
            // Null when no client has this id; the child loads then find nothing and null is
            // returned.
            var matchingClient = await clientQuery.FirstOrDefaultAsync();

            await AddChildRelationships(clientQuery);
            
            CheckNavigationProperties(matchingClient);
            return matchingClient;
        }

        public Task<IdentityResult> Update(Client entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // Attach starts tracking the entity graph and Update marks the entity as modified, so
            // on save all its columns are written, not only the changed ones.
            context.Clients.Attach(entity);
            context.Clients.Update(entity);
            return Task.FromResult(IdentityResult.Success);
        }
    }
}
