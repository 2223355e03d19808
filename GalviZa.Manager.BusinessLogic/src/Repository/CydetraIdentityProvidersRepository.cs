/*
 * Reads and changes dynamic-authentication schemes through CydetraDynamicAuthDbContext. Lookups
 * match on the scheme Name, and Get adds a prefix search, a handler-type filter and paging. Add
 * saves at once. Update and Delete only stage changes in the context, so callers must call Commit
 * afterwards to write them. Commit reports a concurrency conflict as a failed IdentityResult
 * rather than an exception. IsValid checks whether the Schemes table can be queried.
 */
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using AdminUI.Features.DynamicAuthentication;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Repository
{
    public class CydetraIdentityProvidersRepository : ICydetraIdentityProvidersRepository
    {
        private readonly CydetraDynamicAuthDbContext context;

        public CydetraIdentityProvidersRepository(CydetraDynamicAuthDbContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task<CydetraIdentityProviderEntity?> GetByScheme(string scheme)
        {
            if (scheme == null)
            {
                throw new ArgumentNullException(nameof(scheme));
            }

            // Exact match on Name; returns null when no scheme has that name.
            return await context.Schemes.FirstOrDefaultAsync(identityProvider => identityProvider.Name == scheme);
        }

        public async Task<(int Total, IEnumerable<CydetraIdentityProviderEntity> IdentityProviders)> Get(Pagination pagination, string scheme, string? filters = null)
        {
            if (pagination == null)
            {
                throw new ArgumentNullException(nameof(pagination));
            }

            // A null scheme becomes the empty prefix, which every name starts with, so no rows are
            // excluded by name.
            var toMatch = scheme ?? "";
            // Applies filtering with StartsWith, not ignoring case
            var schemes = await ApplyFilters(
                context.Schemes.Where(idp => (idp.Name.StartsWith(toMatch) ||
                idp.DisplayName.StartsWith(toMatch))),
                filters).ToListAsync();

            // The count is taken from the full filtered list before paging, so Total is the number
            // of all matches. For example, 60 matches at page 3 with size 25 skips 50, returns 10
            // and reports Total 60.
            var count = schemes.Count;
            var result = pagination.ApplyPagination(schemes);

            return (count, result);
        }

        public async Task Add(CydetraIdentityProviderEntity entity)
        {
            context.Schemes.Add(entity);
            // Unlike Update and Delete, Add saves straight away.
            await context.SaveChangesAsync();
        }

        public async Task Update(CydetraIdentityProviderEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // The row is found by Name, so Update cannot rename a scheme, and the Name assignment
            // below writes back the same value.
            var dbEntity = await context.Schemes.FirstOrDefaultAsync(identityProvider => identityProvider.Name == entity.Name);
            if (dbEntity == null)
            {
                throw new DynamicAuthenticationNotFoundException($"Dynamic Authentication with Scheme name: {entity.Name}, not found");
            }
            else
            {
                dbEntity.Name = entity.Name;
                dbEntity.DisplayName = entity.DisplayName;
                dbEntity.HandlerType = entity.HandlerType;
                dbEntity.Options = entity.Options;
                // This only marks the row as modified; nothing is written until Commit runs.
                context.Schemes.Update(dbEntity);
            }
        }

        public async Task Delete(string scheme)
        {
            if (scheme == null)
            {
                throw new ArgumentNullException(nameof(scheme));
            }

            var e = await context.Schemes.FirstOrDefaultAsync(x => x.Name == scheme);

            // A name with no matching row is ignored, with no error.
            if (e != null)
            {
                context.Schemes.Remove(e);
            }
        }

        public async Task<IdentityResult> Commit()
        {
            try
            {
                await context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // Only concurrency conflicts are turned into a failed result; any other exception
                // from saving is passed on to the caller.
                return IdentityResult.Failed(new IdentityError { Description = "Optimistic concurrency failure, object has been modified." });
            }

            return IdentityResult.Success;
        }

        private static IQueryable<CydetraIdentityProviderEntity> ApplyFilters(
                    IQueryable<CydetraIdentityProviderEntity> query,
                    string? filters)
        {
            if (string.IsNullOrWhiteSpace(filters))
            {
                return query;
            }

            // Filters are matched case-insensitively as substrings. For example, "OIDC" keeps only
            // Oidc handlers, while "oidc,saml2p" turns on both flags.
            var lower = filters.ToLower();

            bool includeOidc = lower.Contains("oidc");
            bool includeSaml = lower.Contains("saml2p");

            // When both flags or neither is set, including text such as "saml" without "2p", the
            // query falls through to the either-type filter below.
            if (includeOidc ^ includeSaml) // exactly one is true
            {
                return includeOidc
                    ? query.Where(idp => idp.HandlerType.Contains(IxraVia.Oidc))
                    : query.Where(idp => idp.HandlerType.Contains(IxraVia.Saml));
            }

            // Otherwise default: match either SAML or OIDC
            return query.Where(idp =>
                idp.HandlerType.Contains(IxraVia.Oidc) ||
                idp.HandlerType.Contains(IxraVia.Saml));
        }

        /// <summary>
        /// Returns true is identity providers table is valid
        /// Otherwise false will be returned.
        /// </summary>
        /// <returns>True if identity providers table is valid, otherwise false</returns>
        public async Task<bool> IsValid()
        {
            try
            {
                _ = await context.Schemes.FirstOrDefaultAsync();
            }
            catch (SqlException ex)
            {
                // Only this exact missing-table message gives false; any other SQL error still
                // returns true.
                return ex.Message != "Invalid object name 'Schemes'.";
            }
            return true;
        }
    }
}
