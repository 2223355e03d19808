/*
 * Finds service providers in the Duende configuration database by pairing each provider's EntityId
 * with an extended client's ClientId, starting from the base class's GetAllDeep query. The
 * constructor passes the ServiceProviders set to the base and keeps the whole context for the
 * joins. The single and batch lookups return provider entities. The name lookup also joins the
 * clients table for a display name, then hands the found provider to AttachEntity.
 */
using GalviZa.Manager;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Repository;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeServiceProviderRepository : ServiceProviderRepositoryBase
{
    private readonly DuendeAllConfigurationDbContext context;

    public DuendeServiceProviderRepository(DuendeAllConfigurationDbContext context) : base(context.ServiceProviders)
    {
        this.context = context;
    }

    public override async Task<ServiceProvider?> GetByClientId(string clientId)
    {
        // This is an inner join, so a provider with no extended client whose ClientId equals its
        // EntityId is never returned; FirstOrDefaultAsync gives null when nothing matches.
        return await GetAllDeep()
            .Join(
                context.ExtendedClients,
                sp => sp.EntityId,
                ec => ec.ClientId,
                (a, b) => new { ServiceProvider = a, ExtendedClient = b }
            )
            .Where(j => j.ExtendedClient.ClientId == clientId)
            .Select(j => j.ServiceProvider)
            .FirstOrDefaultAsync();
    }

    public override async Task<IEnumerable<ServiceProvider?>?> GetClientsById(IEnumerable<string> ids)
    {
        return await GetAllDeep()
            .Join(
                context.ExtendedClients,
                sp => sp.EntityId,
                ec => ec.ClientId,
                (a, b) => new { ServiceProvider = a, ExtendedClient = b }
            )
            .Where(j => ids.Contains(j.ExtendedClient.ClientId))
            .Select(j => j.ServiceProvider)
            .ToListAsync();
    }
    
    public override async Task<ServiceProviderWithName?> GetByClientIdWithName(string extendedClientDbId)
    {
        // Filters on ExtendedClient.Id, the row's database key, not on the ClientId used by the
        // other two lookups.
        var result = await GetAllDeep()
            .Join(
                context.ExtendedClients,
                sp => sp.EntityId,
                ec => ec.ClientId,
                (a, b) => new { ServiceProvider = a, ExtendedClient = b }
            )
            .Join(context.Clients,
                sp => sp.ExtendedClient.ClientId,
                c => c.ClientId,
                (ec, c) => new {ec, c}
            )
            .Where(j => j.ec.ExtendedClient.Id == extendedClientDbId)
            .Select(j => new ServiceProviderWithName(
                    j.ec.ServiceProvider,
                    j.c.ClientName,
                    j.ec.ExtendedClient.Id))
            .FirstOrDefaultAsync();
        
        // Only a found provider goes to AttachEntity; a null result is returned unchanged.
        if (result != null)
        {
            AttachEntity(result.ServiceProvider);
        }
        
        return result;
    }
}
