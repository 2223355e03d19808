/*
 * Looks up SAML service providers in the identity-server configuration database by matching each
 * provider's EntityId to an extended client's ClientId. The constructor gives the context's
 * ServiceProviders set to the base repository and keeps the context for the joins. Each lookup
 * starts from the base GetAllDeep query, joins extended clients and then filters. The named
 * variant also joins Clients to get a display name, and passes the provider it finds to the base
 * AttachEntity.
 */
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Constants;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using Microsoft.EntityFrameworkCore;
using Cydetra.Saml.Constants;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    public class IdentityServerServiceProviderRepository : ServiceProviderRepositoryBase
    {
        private readonly IdentityServerAllConfigurationDbContext context;

        public IdentityServerServiceProviderRepository(IdentityServerAllConfigurationDbContext context) : base(context.ServiceProviders)
        {
            this.context = context;
        }

        public override async Task<ServiceProvider?> GetByClientId(string clientId)
        {
            var all = GetAllDeep();
            // The inner join drops a provider with no extended client whose ClientId equals its
            // EntityId. FirstOrDefaultAsync returns null when nothing matches and one row when
            // several do.
            var value = await all.Join(context.ExtendedClients,
                        sp => sp.EntityId,
                        ec => ec.ClientId,
                        (sp, ec) => new { sp, ec})
                        .Where(j => j.ec.ClientId == clientId)
                        .Select(j => j.sp)
                        .FirstOrDefaultAsync();
                return value;
        }

        public override async Task<IEnumerable<ServiceProvider>> GetClientsById(IEnumerable<string> ids)
        {
            var all = GetAllDeep();
            // An empty ids list matches nothing, so the result is an empty list.
            return await all.Join(context.ExtendedClients,
                        sp => sp.EntityId,
                        ec => ec.ClientId,
                        (sp, ec) => new { sp, ec })
                        .Where(j => ids.Contains(j.ec.ClientId))
                        .Select(j => j.sp).ToListAsync();
        }

        public override async Task<ServiceProviderWithName?> GetByClientIdWithExtendedClient(string clientId)
        {
            var all = GetAllDeep();
            // Here clientId is compared with the extended client's Id, not its ClientId. That Id
            // goes into the result alongside the ClientName of the Clients row.
            var valueWithName = await all.Join(context.ExtendedClients,
                         sp => sp.EntityId,
                         ec => ec.ClientId,
                         (sp, ec) => new { sp, ec }).Join(
                            context.Clients,
                            sp => sp.ec.ClientId,
                            c => c.ClientId,
                            (ec, c) => new { ec, c })
                            .Where(j => j.ec.ec.Id == clientId)
                        .Select(j => new ServiceProviderWithName(j.ec.sp, j.c.ClientName, j.ec.ec.Id))
                        .FirstOrDefaultAsync();
            // AttachEntity runs only on a match, so a null result is returned as it is.
            if (valueWithName != null)
            {
                this.AttachEntity(valueWithName.ServiceProvider);
            }
            return valueWithName;

        }
    }
}
