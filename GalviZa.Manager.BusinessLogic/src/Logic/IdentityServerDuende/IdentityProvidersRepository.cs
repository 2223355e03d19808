/*
 * Reads and changes the dynamic identity providers held in the Duende configuration DbContext.
 * Writes are only staged: Add, Update and Delete change the context's tracked state, and the
 * caller must save the context for them to persist. Listing goes through ApplyFilters for type and
 * enabled-state keywords, then a prefix match on Scheme or DisplayName, then in-memory paging
 * after the full result is counted. Rows marked NonEditable cannot be updated or deleted.
 */
using AdminUI.Features.DynamicAuthentication;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class IdentityProvidersRepository : IIdentityProvidersRepository
{
    private readonly DuendeAllConfigurationDbContext context;
    /// <summary>
    /// Clock used to stamp Updated in UTC when a provider changes.
    /// </summary>
    private readonly TimeProvider timeProvider;

    public IdentityProvidersRepository(DuendeAllConfigurationDbContext context, TimeProvider timeProvider)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    /// <summary>
    /// Looks the provider up by exact Scheme and returns null when there is none.
    /// </summary>
    public async Task<IdentityProvider> GetByScheme(string scheme)
    {
        ArgumentNullException.ThrowIfNull(scheme);

        var idp = await context.IdentityProviders.FirstOrDefaultAsync(identityProvider => identityProvider.Scheme == scheme);

        return idp;
    }

    public async Task<(int Total, IEnumerable<IdentityProvider> Results)> Get(Pagination pagination, string scheme, string filters = null)
    {
        ArgumentNullException.ThrowIfNull(pagination);

        // Turns a null scheme into an empty prefix so that every filtered row matches.
        var toMatch = scheme ?? "";

        var query = ApplyFilters(context.IdentityProviders, filters)
            .Where(idp =>
            idp.Scheme.StartsWith(toMatch)
            || idp.DisplayName.StartsWith(toMatch));

        // The whole filtered set is loaded here, and paging happens afterwards on the in-memory
        // list.
        var result = await query.ToListAsync();
        // Total counts every match before paging, so a page of 10 out of 35 matches still reports
        // 35.
        var totalResults = result.Count;

        var page = pagination.ApplyPagination(result);

        return (totalResults, page);
    }

    public async Task Add(IdentityProvider entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await context.IdentityProviders.AddAsync(entity);
    }

    public async Task Update(IdentityProvider entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        // The existing row is found by the incoming Scheme, not by Id.
        var existingIdentityProvider = await context.IdentityProviders.FirstOrDefaultAsync(identityProvider => identityProvider.Scheme == entity.Scheme);

        if (existingIdentityProvider == null)
        {
            throw new DynamicAuthenticationNotFoundException($"Dynamic Authentication with Id: {entity.Id}, not found");
        }

        // A non-editable row throws before any field is copied onto the tracked entity.
        if (existingIdentityProvider.NonEditable)
        {
            throw new DynamicAuthenticationNonEditableException($"Dynamic Authentication with Scheme name: {existingIdentityProvider.Scheme}, is set to Non-Editable");
        }

        existingIdentityProvider.Scheme = entity.Scheme;
        existingIdentityProvider.DisplayName = entity.DisplayName;
        existingIdentityProvider.Enabled = entity.Enabled;
        existingIdentityProvider.Type = entity.Type;
        existingIdentityProvider.Properties = entity.Properties;
        // Updated is always set to the current UTC time rather than taken from the incoming
        // entity.
        existingIdentityProvider.Updated = timeProvider.GetUtcNow().UtcDateTime;

        context.IdentityProviders.Update(existingIdentityProvider);
    }

    public async Task Delete(string scheme)
    {
        ArgumentNullException.ThrowIfNull(scheme);

        var identityProvider = await context.IdentityProviders.FirstOrDefaultAsync(x => x.Scheme == scheme);
        // The property pattern is false for null, so a missing scheme falls through and nothing is
        // removed.
        if (identityProvider is { NonEditable: true })
        {
            throw new DynamicAuthenticationNonEditableException($"Dynamic Authentication with Scheme name: {identityProvider.Scheme}, is set to Non-Editable");
        }

        if (identityProvider != null)
        {
            context.IdentityProviders.Remove(identityProvider);
        }
    }

    /// <summary>
    /// Every query is first limited to OIDC and SAML providers, and a blank or null filter returns
    /// just that.
    /// </summary>
    private IQueryable<IdentityProvider> ApplyFilters(IQueryable<IdentityProvider> query, string filters)
    {
        query = query.Where(idp => idp.Type == DynamicAuthConstants.OIDC || idp.Type == DynamicAuthConstants.SAML);

        if (string.IsNullOrWhiteSpace(filters))
        {
            return query;
        }

        // The lowercased filter is searched for each keyword constant, so the keyword checks below
        // run against lowercase text.
        var normalisedFilter = filters.ToLower();

        if (normalisedFilter.Contains(DynamicAuthConstants.OIDC) || normalisedFilter.Contains(DynamicAuthConstants.SAML))
        {
            // Keeps rows whose Type occurs inside the filter text, so naming both types keeps
            // both.
            query = query.Where(x => normalisedFilter.Contains(x.Type));
        }

        // True only when exactly one of the Enabled and Disabled keywords appears; with both or
        // neither, no enabled-state filter is added.
        var containsOnlyOneEnableOrDisable = normalisedFilter.Contains(DynamicAuthConstants.Enabled) ^ normalisedFilter.Contains(DynamicAuthConstants.Disabled);

        if (containsOnlyOneEnableOrDisable && normalisedFilter.Contains(DynamicAuthConstants.Enabled))
        {
            query = query.Where(x => x.Enabled);
        }
        else if (containsOnlyOneEnableOrDisable && normalisedFilter.Contains(DynamicAuthConstants.Disabled))
        {
            query = query.Where(x => !x.Enabled);
        }

        return query;
    }
}
