/*
 * Looks up service providers through a Duende configuration context by linking each provider to an
 * extended client whose ClientId equals the provider's EntityId. Each query starts from the base
 * class's GetAllDeep query, and results come from Entity Framework async operators. The named
 * variant also pulls the client's display name and hands the found provider to AttachEntity.
 */
using AutoMapper;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.PagedListing;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using Microsoft.EntityFrameworkCore;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende
{
    public class DuendeServiceProviderRepository : ServiceProviderRepositoryBase
    {
        private readonly DuendeAllConfigurationDbContext context;

        /// <summary>
        /// The base receives only the ServiceProviders set, while the whole context is kept so the
        /// queries can join ExtendedClients and Clients.
        /// </summary>
        public DuendeServiceProviderRepository(DuendeAllConfigurationDbContext context) : base(context.ServiceProviders)
        {
            this.context = context;
        }

        /// <summary>
        /// This is an inner join, so a provider with no matching extended client never matches and
        /// the result is null.
        /// </summary>
        public override async Task<ServiceProvider?> GetByClientId(string clientId)
        {
            return await GetAllDeep()
                .Join(context.ExtendedClients, sp => sp.EntityId, ec => ec.ClientId, (a, b) => new { a, b })
                .Where(j => j.b.ClientId == clientId)
                .Select(j => j.a)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// If several extended clients share one ClientId, the join returns the same provider once
        /// for each of them.
        /// </summary>
        public override async Task<IEnumerable<ServiceProvider>> GetClientsById(IEnumerable<string> ids)
        {
            return await GetAllDeep()
                .Join(context.ExtendedClients, sp => sp.EntityId, ec => ec.ClientId, (a, b) => new { a, b })
                .Where(j => ids.Contains(j.b.ClientId))
                .Select(j => j.a)
                .ToListAsync();
        }

        /// <summary>
        /// The filter is on the extended client's Id, not its ClientId, and a provider drops out if
        /// no Duende client shares that ClientId.
        /// </summary>
        public override async Task<ServiceProviderWithName?> GetByClientIdWithExtendedClient(string clientId)
        {
            var e = await GetAllDeep()
                // Join for service provider - extended client
                .Join(context.ExtendedClients, sp => sp.EntityId, ec => ec.ClientId, (a, b) => new { a, b })
                // Join for extended client - duende client
                .Join(context.Clients, sp => sp.b.ClientId, c => c.ClientId, (ec, c) => new { ec, c })

                .Where(j => j.ec.b.Id == clientId)
                .Select(j => new ServiceProviderWithName(
                    j.ec.a,
                    j.c.ClientName,
                    j.ec.b.Id))
                .FirstOrDefaultAsync();
            // AttachEntity runs only on a hit; when nothing matches, null is returned as is.
            if (e != null)
            {
                AttachEntity(e.ServiceProvider);
            }
            return e;
        }
    }
}
