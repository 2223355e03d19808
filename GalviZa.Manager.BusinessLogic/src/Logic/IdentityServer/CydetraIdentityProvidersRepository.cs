/*
 * Reads and edits identity-provider scheme rows in the Schemes set of an IdentityServer
 * configuration context. Lookups match the exact Name. Listing narrows by a name or display-name
 * prefix, then by handler type, and pages the loaded list in memory. Add saves at once, while
 * Update and Delete only change tracked entities until SaveChangesAsync next runs on the shared
 * context. IsValid checks whether the Schemes table can be queried.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.CydetraIdentityProvider;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Utils;
using AdminUI.Features.DynamicAuthentication;
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer;

public class CydetraIdentityProvidersRepository : ICydetraIdentityProvidersRepository
{
    private readonly IdentityServerAllConfigurationDbContext context;

    public CydetraIdentityProvidersRepository(IdentityServerAllConfigurationDbContext context)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<CydetraIdentityProviderEntity> GetByScheme(string scheme)
    {
        if (scheme == null) throw new ArgumentNullException(nameof(scheme));

        return await this.context.Schemes.FirstOrDefaultAsync(identityProvider => identityProvider.Name == scheme);
    }

    public async Task<(int, IEnumerable<CydetraIdentityProviderEntity>)> Get(Pagination pagination, string scheme, string filters = null)
    {
        if (pagination == null) throw new ArgumentNullException(nameof(pagination));

        // A null scheme becomes an empty prefix, and every string starts with the empty string, so
        // no name narrowing takes place.
        string toMatch = scheme ?? "";

        var items = await ApplyFilters(this.context.Schemes.Where(idp =>
                idp.Name.StartsWith(toMatch) || idp.DisplayName.StartsWith(toMatch))
            , filters).ToListAsync();

        // The total is taken from the whole filtered list before paging, so it counts every match,
        // not just the returned page.
        var count = items.Count;
        var results = pagination.ApplyPagination(items);

        return (count, results);
    }

    public async Task Add(CydetraIdentityProviderEntity entity)
    {
        context.Schemes.Add(entity);
        await context.SaveChangesAsync();
    }

    public async Task Update(CydetraIdentityProviderEntity entity)
    {
        if (entity == null) throw new ArgumentNullException(nameof(entity));

        // The row is found by the incoming Name, so the Name copied below keeps its current value
        // and only the other three fields change.
        var dbEntity = await this.context.Schemes.FirstOrDefaultAsync(identityProvider => identityProvider.Name == entity.Name) ??
                       throw new DynamicAuthenticationNotFoundException($"Dynamic Authentication with Scheme name: {entity.Name}, not found");

        dbEntity.Name = entity.Name;
        dbEntity.DisplayName = entity.DisplayName;
        dbEntity.HandlerType = entity.HandlerType;
        dbEntity.Options = entity.Options;

        this.context.Schemes.Update(dbEntity);
    }

    public async Task Delete(string scheme)
    {
        if (scheme == null) throw new ArgumentNullException(nameof(scheme));

        var dbEntity = await this.context.Schemes.FirstOrDefaultAsync(x => x.Name == scheme);
        // A scheme that is not found is ignored rather than raising an error.
        if (dbEntity != null)
        {
            this.context.Schemes.Remove(dbEntity);
        }
    }

    private static IQueryable<CydetraIdentityProviderEntity> ApplyFilters(IQueryable<CydetraIdentityProviderEntity> query, string filters)
    {
        if (string.IsNullOrWhiteSpace(filters))
        {
            return query;
        }

        var lowercaseFilters = filters.ToLower();

        var oidc = lowercaseFilters.Contains("oidc");
        var saml = lowercaseFilters.Contains("saml2p");

        // Only when exactly one keyword is present does the query narrow to that handler type. For
        // example, "OIDC" keeps only Oidc handlers, while "oidc,saml2p" or "ldap" reaches neither
        // branch and falls through to the combined filter below.
        if (oidc ^ saml)
        {
            if (oidc)
            {
                return query.Where(idp => idp.HandlerType.Contains(IxraVia.Oidc));
            }

            if (saml)
            {
                return query.Where(idp => idp.HandlerType.Contains(IxraVia.Saml));
            }
        }

        return query.Where(idp => idp.HandlerType.Contains(IxraVia.Oidc) || idp.HandlerType.Contains(IxraVia.Saml));
    }

    public async Task<bool> IsValid()
    {
        try
        {
            await this.context.Schemes.FirstOrDefaultAsync();
        }
        catch (SqlException e)
        {
            // Only the missing-table message yields false. Any other SQL error still counts as
            // valid, and other exception types propagate.
            return e.Message != "Invalid object name 'Schemes'.";
        }

        return true;
    }
}
