/*
 * Reads and changes dynamic identity providers stored through Duende's Entity Framework
 * configuration context, and finds them by scheme name. Listing limits the set to OIDC and SAML
 * types, applies optional keyword filters, matches a scheme or display-name prefix, and then pages
 * the results in memory. Add, Update and Delete only change tracked entities, because no method
 * here calls SaveChanges. Providers flagged NonEditable reject both update and delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdminUI.Features.DynamicAuthentication;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.EntityFrameworkCore;
using Duende.IdentityServer.EntityFramework.Entities;
using IdentityServerIdentityProvider = Duende.IdentityServer.EntityFramework.Entities.IdentityProvider;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende
{
    public class IdentityProvidersRepository : IIdentityProvidersRepository
    {
        /// <summary>
        /// Shared context whose change tracker holds every add, update and removal until the
        /// context is saved.
        /// </summary>
        private readonly DuendeAllConfigurationDbContext context;
        /// <summary>
        /// Source of the Updated timestamp that Update sets.
        /// </summary>
        private readonly TimeProvider timeProvider;

        public IdentityProvidersRepository(DuendeAllConfigurationDbContext context, TimeProvider timeProvider)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
            this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        }

        public async Task<IdentityServerIdentityProvider?> GetByScheme(string scheme)
        {
            ArgumentNullException.ThrowIfNull(scheme);

            return await context.IdentityProviders.FirstOrDefaultAsync(identityProvider => identityProvider.Scheme == scheme);
        }

        public async Task<(int TotalLength, IEnumerable<IdentityServerIdentityProvider> Entities)> Get(Pagination pagination, string? scheme, string? filters = null)
        {
            ArgumentNullException.ThrowIfNull(pagination);

            // A null scheme becomes an empty prefix, and StartsWith with an empty string matches
            // every row, so every filtered provider is returned.
            string toMatch = scheme ?? "";

            var result = await ApplyFilters(context.IdentityProviders, filters)
                .Where(idp => idp.Scheme.StartsWith(toMatch) || idp.DisplayName.StartsWith(toMatch)).ToListAsync();

            // The count is taken on the full in-memory list before paging, so TotalLength covers
            // all matches and not just the returned page.
            var totalLength = result.Count;

            IEnumerable<IdentityServerIdentityProvider> entities = pagination.ApplyPagination(result);

            return (totalLength, entities);
        }

        public async Task Add(IdentityServerIdentityProvider entity)
        {
            ArgumentNullException.ThrowIfNull(entity);

            // This only starts tracking the new entity, which is written when the context is
            // saved.
            await context.IdentityProviders.AddAsync(entity);
        }

        public async Task Update(IdentityServerIdentityProvider entity)
        {
            ArgumentNullException.ThrowIfNull(entity);

            // The stored row is found by Scheme and not by Id, so this method cannot change a
            // provider's scheme.
            var identityProvider = await context.IdentityProviders.FirstOrDefaultAsync(identityProvider => identityProvider.Scheme == entity.Scheme);

            if (identityProvider is null)
            {
                throw new DynamicAuthenticationNotFoundException($"Dynamic Authentication with Id: {entity.Id}, not found");
            }

            if (identityProvider.NonEditable)
            {
                throw new DynamicAuthenticationNonEditableException($"Dynamic Authentication with Scheme name: {identityProvider.Scheme}, is set to Non-Editable");
            }

            identityProvider.Scheme = entity.Scheme;
            identityProvider.DisplayName = entity.DisplayName;
            identityProvider.Enabled = entity.Enabled;
            identityProvider.Type = entity.Type;
            identityProvider.Properties = entity.Properties;
            // The timestamp comes from the injected clock in UTC and is not copied from the
            // incoming entity.
            identityProvider.Updated = timeProvider.GetUtcNow().UtcDateTime;

            context.IdentityProviders.Update(identityProvider);
        }
        public async Task Delete(string scheme)
        {
            ArgumentNullException.ThrowIfNull(scheme);

            IdentityServerIdentityProvider? idp = await context.IdentityProviders.FirstOrDefaultAsync(x => x.Scheme == scheme);

            // A scheme with no matching row is ignored without error, while a non-editable row
            // throws before anything is removed.
            if (idp is not null && idp.NonEditable)
            {
                throw new DynamicAuthenticationNonEditableException($"Dynamic Authentication with Scheme name: {idp.Scheme}, is set to Non-Editable");
            }

            if (idp is not null)
            {
                context.IdentityProviders.Remove(idp);
            }
        }

        /// <summary>
        /// Builds the query without running it. Every listing is first limited to OIDC and SAML
        /// providers, then narrowed by keywords found anywhere in the lowercased filter text.
        /// </summary>
        IQueryable<IdentityServerIdentityProvider> ApplyFilters(IQueryable<IdentityServerIdentityProvider> query, string? filters)
        {
            query = query.Where(idp => idp.Type == DynamicAuthConstants.OIDC || idp.Type == DynamicAuthConstants.SAML);

            if (string.IsNullOrWhiteSpace(filters))
            {
                return query;
            }

            string normalisedFilter = filters.ToLower();

            if (normalisedFilter.Contains(DynamicAuthConstants.OIDC) || normalisedFilter.Contains(DynamicAuthConstants.SAML))
            {
                // Keeps providers whose Type appears as a substring of the filter text, so a
                // filter that names both types keeps both.
                query = query.Where(x => normalisedFilter.Contains(x.Type));
            }

            // Exclusive or: a status filter applies only when exactly one of the enabled and
            // disabled keywords appears, and naming both or neither leaves status unrestricted.
            bool hasStatusFilter = normalisedFilter.Contains(DynamicAuthConstants.Enabled) ^ normalisedFilter.Contains(DynamicAuthConstants.Disabled);
            if (hasStatusFilter && normalisedFilter.Contains(DynamicAuthConstants.Enabled))
            {
                query = query.Where(x => x.Enabled);
            }
            else if (hasStatusFilter && normalisedFilter.Contains(DynamicAuthConstants.Disabled))
            {
                query = query.Where(x => !x.Enabled);
            }

            return query;
        }
    }
}
