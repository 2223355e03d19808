/*
 * Stores and queries dynamic identity providers in the Duende configuration DbContext. Add, Update
 * and Delete only stage changes on the context and none of them calls SaveChanges, so the caller
 * must save afterwards. Get narrows the table through ApplyFilters and then by a scheme or
 * display-name prefix, loads every match into memory to count it, and only then pages the list.
 * Update and Delete find rows by Scheme and refuse rows flagged NonEditable.
 */
using AdminUI.Features.DynamicAuthentication;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Constants;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class IdentityProvidersRepository : IIdentityProvidersRepository
{
    private readonly DuendeAllConfigurationDbContext context;
    /// <summary>
    /// Supplies the UTC time that Update writes to Updated.
    /// </summary>
    private readonly TimeProvider timeProvider;

    public IdentityProvidersRepository(DuendeAllConfigurationDbContext context, TimeProvider timeProvider)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    /// <summary>
    /// Returns the first provider whose Scheme equals the argument exactly, or null when none
    /// matches.
    /// </summary>
    public async Task<IdentityProvider> GetByScheme(string scheme)
    {
        ArgumentNullException.ThrowIfNull(scheme, nameof(scheme));

        return await this.context
            .IdentityProviders
            .FirstOrDefaultAsync(identityProvider => identityProvider.Scheme == scheme);
    }

    /// <summary>
    /// A null scheme becomes an empty prefix, which every non-null string starts with, so all
    /// filtered rows are kept. For example, the prefix "oid" keeps a row whose Scheme is
    /// "oidc-main" or whose DisplayName is "oid test".
    /// </summary>
    public async Task<(int totalCount, IEnumerable<IdentityProvider> paginatedEntities)> Get(Pagination pagination, string scheme, string filters = null)
    {
        ArgumentNullException.ThrowIfNull(pagination, nameof(pagination));

        var matching = await this.ApplyFilters(this.context.IdentityProviders, filters)
            .Where(idp => idp.Scheme.StartsWith(scheme ?? string.Empty) ||
                          idp.DisplayName.StartsWith(scheme ?? string.Empty))
            .ToListAsync();

        // The count is taken before paging, so it reports all matches and not the size of the
        // returned page.
        var totalCount = matching.Count;
        var page = pagination.ApplyPagination(matching);
        return (totalCount, page);
    }

    public async Task Add(IdentityProvider entity)
    {
        ArgumentNullException.ThrowIfNull(entity, nameof(entity));

        await this.context.IdentityProviders.AddAsync(entity);
    }

    public async Task Update(IdentityProvider entity)
    {
        ArgumentNullException.ThrowIfNull(entity, nameof(entity));

        // The row is matched by Scheme; the Id appears only in the error message.
        var existing = await this.context.IdentityProviders.FirstOrDefaultAsync(identityProvider => identityProvider.Scheme == entity.Scheme);
        if (existing is null)
        {
            throw new DynamicAuthenticationNotFoundException($"Dynamic Authentication with Id: {entity.Id}, not found");
        }

        // Non-editable rows are rejected before any field is copied, so the tracked entity stays
        // unchanged.
        if (existing.NonEditable)
        {
            throw new DynamicAuthenticationNonEditableException(
                $"Dynamic Authentication with Scheme name: {existing.Scheme}, is set to Non-Editable");
        }

        existing.Scheme = entity.Scheme;
        existing.DisplayName = entity.DisplayName;
        existing.Enabled = entity.Enabled;
        existing.Type = entity.Type;
        existing.Properties = entity.Properties;
        existing.Updated = this.timeProvider.GetUtcNow().UtcDateTime;

        // Marks the tracked row as modified; nothing is written until the context is saved.
        this.context.IdentityProviders.Update(existing);
    }

    public async Task Delete(string scheme)
    {
        ArgumentNullException.ThrowIfNull(scheme, nameof(scheme));

        var entity = await this.context.IdentityProviders.FirstOrDefaultAsync(x => x.Scheme == scheme);
        // A missing scheme is not an error, and Delete then does nothing, while a non-editable row
        // throws instead of being removed.
        if (entity is not null && entity.NonEditable)
        {
            throw new DynamicAuthenticationNonEditableException(
                $"Dynamic Authentication with Scheme name: {entity.Scheme}, is set to Non-Editable");
        }

        if (entity is not null)
        {
            this.context.IdentityProviders.Remove(entity);
        }
    }
    
    /// <summary>
    /// Always limits the query to the OIDC and SAML types, then reads keywords from a free-text
    /// filter string, which is lowercased before the constants are searched in it.
    /// </summary>
    private IQueryable<IdentityProvider> ApplyFilters(IQueryable<IdentityProvider> query, string filters)
    {
        query = query.Where(idp => idp.Type == DynamicAuthConstants.OIDC || idp.Type == DynamicAuthConstants.SAML);

        if (string.IsNullOrWhiteSpace(filters))
        {
            return query;
        }

        var normalisedFilter = filters.ToLower();

        if (normalisedFilter.Contains(DynamicAuthConstants.OIDC) || normalisedFilter.Contains(DynamicAuthConstants.SAML))
        {
            // Keeps rows whose Type occurs inside the filter string, so a filter naming both types
            // keeps both.
            query = query.Where(x => normalisedFilter.Contains(x.Type));
        }

        // Both Enabled and Disabled filters can't be applied at same time, so using XOR gate to verify that only one is TRUE
        bool showDisabled = normalisedFilter.Contains(DynamicAuthConstants.Enabled) ^ normalisedFilter.Contains(DynamicAuthConstants.Disabled);
        // When both keywords or neither appear, the XOR is false and no enabled-state filter is
        // added.
        if (showDisabled && normalisedFilter.Contains(DynamicAuthConstants.Enabled))
        {
            query = query.Where(x => x.Enabled);
        }
        else if (showDisabled && normalisedFilter.Contains(DynamicAuthConstants.Disabled))
        {
            query = query.Where(x => !x.Enabled);
        }

        return query;
    }
}
