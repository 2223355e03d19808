/*
 * Stores ASP.NET Core Identity users through an Entity Framework context, extending the stock
 * UserStore with soft deletion, a separate claim-type table and eager loading of each user's
 * roles, claims, logins and tokens. The constructor turns AutoSaveChanges off, so the overrides
 * here and the base Create and Update only stage tracked changes, and the caller must save the
 * context afterwards. The IncludeDeletedUsers flag is read by the user lookups to decide whether
 * rows marked IsDeleted come back. AddClaimsAsync and ReplaceClaimAsync look up each claim type by
 * name in context.ClaimTypes and throw InvalidOperationException when it is missing.
 */
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Identity
{
    /// <summary>
    ///  EF implementation of IUserStore
    /// </summary>
    public class GalviZaUserStore<TUser> : UserStore<TUser, GalviZaRole, GalviZaDbContext<TUser>, string, GalviZaClaim, GalviZaUserRole, IdentityUserLogin<string>, IdentityUserToken<string>, IdentityRoleClaim<string>>, IHardDeleteUserStore<TUser>
        where TUser : GalviZaUser
    {
        /// <summary>
        /// The same context the base store exposes as Context; the overrides read and track
        /// entities through this reference.
        /// </summary>
        private readonly GalviZaDbContext<TUser> context;

        public GalviZaUserStore(GalviZaDbContext<TUser> context, IdentityErrorDescriber describer = null)
            : base(context, describer)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
            // With auto-save off, nothing these methods stage reaches the database until the
            // caller calls SaveChanges on the context.
            AutoSaveChanges = false;

            // Lookups hide soft-deleted users unless a caller opts in.
            IncludeDeletedUsers = false;
        }

        /// <summary>
        /// Read on every call, so changing it between calls changes what FindByIdAsync,
        /// FindByNameAsync, FindByEmailAsync, GetUsersInRoleAsync and GetUsersForClaimAsync return;
        /// GetClaimsAsync ignores it.
        /// </summary>
        public bool IncludeDeletedUsers { get; set; }

        public override Task<IdentityResult> CreateAsync(TUser user, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // Attaching the referenced claim types and roles marks them Unchanged, so when the
            // base store adds the user graph it does not try to insert these existing rows a
            // second time; this must happen before base.CreateAsync.
            context.ClaimTypes.AttachRange(user.Claims.Where(x => x.ClaimTypeNav != null).Select(x => x.ClaimTypeNav));
            context.Roles.AttachRange(user.Roles.Where(x => x.Role != null).Select(x => x.Role));

            return base.CreateAsync(user, cancellationToken);
        }

        public override Task<IdentityResult> UpdateAsync(TUser user, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // Same attach as in creation, so updating the user graph does not treat navigated
            // claim types or roles as new rows.
            context.ClaimTypes.AttachRange(user.Claims.Where(x => x.ClaimTypeNav != null).Select(x => x.ClaimTypeNav));
            context.Roles.AttachRange(user.Roles.Where(x => x.Role != null).Select(x => x.Role));

            return base.UpdateAsync(user, cancellationToken);
        }

        public override Task<IdentityResult> DeleteAsync(TUser user, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // Attach brings a detached user under tracking before its fields are changed; the row
            // is kept and only flagged, so it drops out of lookups while IncludeDeletedUsers is
            // false.
            context.Users.Attach(user);
            user.IsDeleted = true;
            // Clearing logins and tokens and nulling the password hash leaves the retained row
            // with no stored credentials.
            user.Logins.Clear();
            user.Tokens.Clear();
            user.PasswordHash = null;
            // A fresh concurrency stamp makes any copy of this user loaded earlier fail its next
            // optimistic-concurrency update.
            user.ConcurrencyStamp = Guid.NewGuid().ToString();
            context.Users.Update(user);
            // Reports success at once although nothing is written yet; the soft delete lands on
            // the next save.
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Unlike DeleteAsync this removes the row itself, still deferred until the context is
        /// saved.
        /// </summary>
        public Task<IdentityResult> HardDeleteAsync(TUser user, CancellationToken cancellationToken)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            context.Users.Remove(user);
            return Task.FromResult(IdentityResult.Success);
        }

        public override Task<TUser> FindByIdAsync(string userId, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            // Loads the user together with its roles, claims with their types, logins and tokens,
            // so callers get populated navigations without further queries.
            var query = context.Users
                .Include(x => x.Roles)
                .ThenInclude(x => x.Role)
                .Include(x => x.Claims)
                .ThenInclude(x => x.ClaimTypeNav)
                .Include(x => x.Logins)
                .Include(x => x.Tokens);

            // The deleted filter is part of the database query here, so a deleted match yields
            // null.
            if (!IncludeDeletedUsers)
            {
                return query.FirstOrDefaultAsync(x => x.Id == userId && !x.IsDeleted, cancellationToken);
            }

            return query.FirstOrDefaultAsync(x => x.Id == userId, cancellationToken);
        }

        public override Task<TUser> FindByNameAsync(string normalizedUserName, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);

            var query = context.Users
                .Include(x => x.Roles)
                .ThenInclude(x => x.Role)
                .Include(x => x.Claims)
                .ThenInclude(x => x.ClaimTypeNav)
                .Include(x => x.Logins)
                .Include(x => x.Tokens);

            if (!IncludeDeletedUsers)
            {
                return query.FirstOrDefaultAsync(x => x.NormalizedUserName == normalizedUserName && !x.IsDeleted,
                    cancellationToken);
            }

            return query.FirstOrDefaultAsync(x => x.NormalizedUserName == normalizedUserName, cancellationToken);
        }

        public override async Task<IList<TUser>> GetUsersInRoleAsync(string normalizedRoleName, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            // A blank role name throws, while a well-formed name with no matching role falls
            // through to an empty list.
            if (string.IsNullOrWhiteSpace(normalizedRoleName))
            {
                throw new ArgumentException($"Value cannot be null or whitespace.", nameof(normalizedRoleName));
            }

            var role = await context.Roles.FirstOrDefaultAsync(x => x.NormalizedName == normalizedRoleName, cancellationToken);
            if (role != null)
            {
                // Joins the user-role links to the base Users set, keeping only links to the
                // resolved role's Id.
                var query = from userrole in context.UserRoles
                            join user in Users on userrole.UserId equals user.Id
                            where userrole.RoleId.Equals(role.Id)
                            select user;

                List<TUser> users;
                if (IncludeDeletedUsers)
                {
                    users = await query.ToListAsync(cancellationToken);
                }
                else
                {
                    // The deleted filter is added to the query before it runs, so deleted users
                    // are never loaded.
                    users = await query.Where(x => !x.IsDeleted).ToListAsync(cancellationToken);
                }
                return users;
            }

            return new List<TUser>();
        }

        public override async Task<IList<Claim>> GetClaimsAsync(TUser user, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // Includes the claim type so ToClaim can build each Claim; every claim row of the user
            // is returned whether or not the user is deleted.
            return await context.UserClaims.Include(x => x.ClaimTypeNav).Where(x => x.UserId == user.Id).Select(x => x.ToClaim()).ToListAsync(cancellationToken);
        }

        public override async Task AddClaimsAsync(TUser user, IEnumerable<Claim> claims, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            foreach (var claim in claims)
            {
                // One query per incoming claim; the store never creates claim types, and when one
                // is unknown the exception leaves claims from earlier iterations already tracked
                // for insertion.
                var claimType = await context.ClaimTypes.FirstOrDefaultAsync(x => x.Name == claim.Type, cancellationToken);
                if (claimType == null)
                {
                    throw new InvalidOperationException();
                }

                // ClaimType is taken from the stored claim-type row rather than copied from the
                // incoming claim.
                context.UserClaims.Add(new GalviZaClaim() { UserId = user.Id, ClaimType = claimType.Name, ClaimValue = claim.Value });

            }
        }

        public override async Task ReplaceClaimAsync(TUser user, Claim claim, Claim newClaim, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // Matches by value and by the type name reached through ClaimTypeNav; the new type is
            // only resolved when something matched, so an unknown new type is ignored if the old
            // claim is absent.
            var matchedClaims = await context.UserClaims.Where(uc => uc.UserId.Equals(user.Id) && uc.ClaimValue == claim.Value && uc.ClaimTypeNav.Name == claim.Type).ToListAsync(cancellationToken);
            if (matchedClaims.Any())
            {
                var newClaimType = await context.ClaimTypes.FirstOrDefaultAsync(x => x.Name == newClaim.Type, cancellationToken);
                if (newClaimType == null)
                {
                    throw new InvalidOperationException();
                }

                // Every matching row is rewritten, so duplicates of the old claim all become the
                // new claim.
                foreach (GalviZaClaim matchedClaim in matchedClaims)
                {
                    matchedClaim.ClaimValue = newClaim.Value;
                    matchedClaim.ClaimType = newClaimType.Name;
                }
            }
        }

        public override async Task RemoveClaimsAsync(TUser user, IEnumerable<Claim> claims, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // Loads all of the user's claims once and filters in memory per requested claim, so a
            // requested claim the user lacks is simply skipped.
            var userClaims = await context.UserClaims.Include(x => x.ClaimTypeNav).Where(uc => uc.UserId.Equals(user.Id)).ToListAsync(cancellationToken);
            foreach (var claim in claims)
            {
                foreach (GalviZaClaim c in userClaims.Where(x => x.ClaimTypeNav.Name == claim.Type && x.ClaimValue == claim.Value))
                {
                    context.UserClaims.Remove(c);
                }
            }
        }

        public override async Task<IList<TUser>> GetUsersForClaimAsync(Claim claim, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);

            // Matches users by claim type name and value through their claims.
            var query = from user in context.Users
                        where user.Claims.Any(y => y.ClaimTypeNav.Name == claim.Type && y.ClaimValue == claim.Value)
                        select user;

            var result = await query.ToListAsync(cancellationToken);

            // Deleted users are filtered after loading, unlike the Find methods; with three
            // matches of which one is deleted, three rows load and two are returned.
            return IncludeDeletedUsers ? result : result.Where(x => !x.IsDeleted).ToList();
        }

        public override Task SetSecurityStampAsync(TUser user, string stamp, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // Only sets the property; it is persisted with the user on the next save.
            user.SecurityStamp = stamp;
            return Task.CompletedTask;
        }

        public override Task<string> GetSecurityStampAsync(TUser user, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            return Task.FromResult(user.SecurityStamp);
        }

        public override Task<TUser> FindByEmailAsync(string normalizedEmail, CancellationToken cancellationToken = default)
        {
            ThrowIfCancelledOrDisposed(cancellationToken);
            var query = context.Users
                .Include(x => x.Roles)
                .ThenInclude(x => x.Role)
                .Include(x => x.Claims)
                .ThenInclude(x => x.ClaimTypeNav)
                .Include(x => x.Logins)
                .Include(x => x.Tokens);

            if (!IncludeDeletedUsers)
            {
                return query.FirstOrDefaultAsync(x => x.NormalizedEmail == normalizedEmail && !x.IsDeleted,
                    cancellationToken);
            }

            return query.FirstOrDefaultAsync(x => x.NormalizedEmail == normalizedEmail, cancellationToken);
        }

        /// <summary>
        /// Disposal is checked first, so a disposed store throws ObjectDisposedException even if
        /// the token is also cancelled.
        /// </summary>
        private void ThrowIfCancelledOrDisposed(CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            cancellationToken.ThrowIfCancellationRequested();
        }

        protected override GalviZaClaim CreateUserClaim(TUser user, Claim claim)
        {
            // Hook the base store calls to build claim rows; it resolves the claim type
            // synchronously through the base Context.
            var claimType = Context.ClaimTypes.FirstOrDefault(x => x.Name == claim.Type);

            return new GalviZaClaim
            {
                UserId = user.Id,
                ClaimType = claimType.Name,
                ClaimValue = claim.Value
            };
        }

        /// <summary>
        /// Copies the external login details onto a new link row for the user.
        /// </summary>
        protected override IdentityUserLogin<string> CreateUserLogin(TUser user, UserLoginInfo login)
            => new IdentityUserLogin<string>
            {
                UserId = user.Id,
                ProviderKey = login.ProviderKey,
                LoginProvider = login.LoginProvider,
                ProviderDisplayName = login.ProviderDisplayName
            };

        /// <summary>
        /// Builds a token row keyed by user, provider and name.
        /// </summary>
        protected override IdentityUserToken<string> CreateUserToken(TUser user, string loginProvider, string name, string value)
            => new IdentityUserToken<string>
            {
                UserId = user.Id,
                LoginProvider = loginProvider,
                Name = name,
                Value = value
            };

        /// <summary>
        /// Links by ids only; neither navigation property is set.
        /// </summary>
        protected override GalviZaUserRole CreateUserRole(TUser user, GalviZaRole role)
        {
            return new GalviZaUserRole()
            {
                UserId = user.Id,
                RoleId = role.Id
            };
        }
    }
}
