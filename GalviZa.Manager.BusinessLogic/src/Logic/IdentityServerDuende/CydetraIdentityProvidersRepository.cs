/*
 * Stores and queries identity provider rows in the Schemes set of the configuration DbContext,
 * keyed by Name. Add saves at once, while Update and Delete only change tracked entities. Their
 * changes persist only when SaveChanges is later called on the same context. Get narrows rows by
 * handler type, matches a prefix of Name or DisplayName, counts the matches and pages them in
 * memory. IsValid checks whether the Schemes table exists.
 */
using AdminUI.Features.DynamicAuthentication;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.CydetraIdentityProvider;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende
{
    public class CydetraIdentityProvidersRepository : ICydetraIdentityProvidersRepository
    {
        private readonly DuendeAllConfigurationDbContext context;

        public CydetraIdentityProvidersRepository(DuendeAllConfigurationDbContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task<CydetraIdentityProviderEntity?> GetByScheme(string scheme)
        {
            if (scheme == null)
        {
                throw new ArgumentNullException(nameof(scheme));
            }

            // Returns null when no row has this Name.
            var idp = await context.Schemes.FirstOrDefaultAsync(identityProvider => identityProvider.Name == scheme);

            return idp;
        }

        public async Task<(int, IEnumerable<CydetraIdentityProviderEntity>)> Get(Pagination pagination, string scheme, string? filters = null)
        {
            pagination = pagination ?? throw new ArgumentNullException(nameof(pagination));

            // A null scheme becomes an empty string, and StartsWith with an empty string matches
            // every row, so no name filter applies.
            var toMatch = scheme ?? "";

            var query = ApplyFilters(context.Schemes, filters)
                .Where(idp =>
                idp.Name.StartsWith(toMatch)
                || idp.DisplayName.StartsWith(toMatch));

            // All matches are loaded first, so the total counts every match before paging. The
            // page is then taken from this in-memory list.
            var result = await query.ToListAsync();
            var totalResults = result.Count;

            var page = pagination.ApplyPagination(result);

            return (totalResults, page);
        }

        public async Task Add(CydetraIdentityProviderEntity entity)
        {
            context.Schemes.Add(entity);
            await context.SaveChangesAsync();
        }

        public async Task Update(CydetraIdentityProviderEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // Rows are found by Name, so Update cannot rename a provider, and an unknown Name
            // throws instead of inserting a new row.
            var existingIdentityProvider = await context.Schemes.FirstOrDefaultAsync(identityProvider => identityProvider.Name == entity.Name);

            if (existingIdentityProvider == null)
            {
                throw new DynamicAuthenticationNotFoundException($"Dynamic Authentication with Scheme name: {entity.Name}, not found");
            }

            existingIdentityProvider.Name = entity.Name;
            existingIdentityProvider.DisplayName = entity.DisplayName;
            existingIdentityProvider.HandlerType = entity.HandlerType;
            existingIdentityProvider.Options = entity.Options;

            context.Schemes.Update(existingIdentityProvider);
        }

        public async Task Delete(string scheme)
        {
            if (scheme == null)
            {
                throw new ArgumentNullException(nameof(scheme));
            }

            var identityProvider = await context.Schemes.FirstOrDefaultAsync(x => x.Name == scheme);

            // A scheme that does not exist is ignored without error.
            if (identityProvider != null)
            {
                context.Schemes.Remove(identityProvider);
            }
        }

        private static IQueryable<CydetraIdentityProviderEntity> ApplyFilters(IQueryable<CydetraIdentityProviderEntity> query, string filters)
        {
            if (string.IsNullOrWhiteSpace(filters))
            {
                return query;
            }

            // Keywords are matched case-insensitively anywhere in the text, so "OIDC" or
            // "use-saml2p" both count.
            var lowerCaseFilters = filters.ToLower();
            var containsOidc = lowerCaseFilters.Contains("oidc");
            var containsSaml2P = lowerCaseFilters.Contains("saml2p");

            // Exactly one keyword narrows the rows to that handler type. For example, "oidc" keeps
            // only OIDC rows, while "oidc,saml2p", or a text with neither keyword, falls through
            // to the last line and keeps rows of either type.
            if (containsOidc ^ containsSaml2P)
            {
                if (containsOidc)
                {
                    return query.Where(idp => idp.HandlerType.Contains(IxraVia.Oidc));
                }

                if (containsSaml2P)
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
                _ = await context.Schemes.FirstOrDefaultAsync();
            }
            catch (SqlException ex)
            {
                // Only this missing-table message yields false. Any other SqlException also ends
                // in true, and other exception types propagate.
                if (ex.Message == "Invalid object name 'Schemes'.")
                {
                    return false;
                }
            }

            return true;
        }
    }
}
