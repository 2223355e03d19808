/*
 * Extends ASP.NET Core Identity's RoleManager for GalviZaRole with queries that read the Roles set
 * directly, plus batch claim helpers. The Find methods use the base Roles queryable and
 * CancellationToken and return null when no role matches. Only FindByIdWithUsersAsync eager-loads
 * Users. The batch methods call the base single-claim methods once per claim, so persistence
 * follows whatever the injected store does on each call.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    /// <summary>
    /// Role manager for GalviZa roles
    /// </summary>
    public class GalviZaRoleManager : RoleManager<GalviZaRole>, IRoleManager
    {
        public GalviZaRoleManager(IRoleStore<GalviZaRole> store,
        IEnumerable<IRoleValidator<GalviZaRole>> roleValidators,
        ILookupNormalizer keyNormalizer,
        IdentityErrorDescriber errors,
        ILogger<GalviZaRoleManager> logger)
        : base(store, roleValidators, keyNormalizer, errors, logger)
        {
            // Rejects a missing store explicitly; the other services are passed to the base
            // unchecked here.
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }
        }

        /// <summary>
        /// Returns the Role
        /// </summary>
        public Task<GalviZaRole> FindByIdLightWeightAsync(string roleId)
        {
            // No navigation properties are included, which keeps this query lighter than
            // FindByIdWithUsersAsync.
            return Roles.FirstOrDefaultAsync(u => u.Id == roleId, CancellationToken);
        }

        /// <summary>
        /// Returns the Role
        /// </summary>
        public Task<GalviZaRole> FindByNameLightWeightAsync(string roleName)
        {
            // The argument goes through the same KeyNormalizer used for stored NormalizedName
            // values, so differently cased names resolve to one role.
            return Roles.FirstOrDefaultAsync(x => x.NormalizedName == KeyNormalizer.NormalizeName(roleName), CancellationToken);
        }

        /// <summary>
        /// AddClaimsAsync
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<IdentityResult> AddClaimsAsync(GalviZaRole role, IEnumerable<Claim> claims)
        {
            if (role == null)
            {
                throw new ArgumentNullException(nameof(role));
            }
            if (claims == null)
            {
                throw new ArgumentNullException(nameof(claims));
            }

            // Claims are added one at a time in enumeration order. An empty sequence makes no
            // calls and still returns Success.
            foreach (var claim in claims)
            {
                await AddClaimAsync(role, claim);
            }
            // Returned once every claim has been passed to AddClaimAsync.
            return IdentityResult.Success;
        }

        /// <summary>
        /// RemoveClaimsAsync
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<IdentityResult> RemoveClaimsAsync(GalviZaRole role, IEnumerable<Claim> claims)
        {
            if (role == null)
            {
                throw new ArgumentNullException(nameof(role));
            }

            if (claims == null)
            {
                throw new ArgumentNullException(nameof(claims));
            }

            foreach (var claim in claims)
            {
                // Mirrors AddClaimsAsync: removals run in sequence, and each is awaited before the
                // next starts.
                await RemoveClaimAsync(role, claim);
            }
            return IdentityResult.Success;
        }

        /// <summary>
        /// FindByIdWithUsersAsync
        /// </summary>
        public Task<GalviZaRole> FindByIdWithUsersAsync(string roleId)
        {
            // Eager-loads the Users navigation, so callers can read the role's members without
            // another query.
            return Roles
                .Include(role => role.Users)
                .FirstOrDefaultAsync(u => u.Id == roleId, CancellationToken);
        }
    }
}
