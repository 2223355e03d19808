/*
 * Adapts the Entity Framework Core role store to GalviZaRole and the generic GalviZaDbContext,
 * with a non-generic subclass fixed to GalviZaUser. Each public override checks disposal and
 * cancellation first, then rejects a null argument, and only then delegates to the base store or
 * queries Roles. The constructor turns AutoSaveChanges off, so create and update calls only stage
 * changes in the shared context.
 */
using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Identity;

/// <inheritdoc />
public class GalviZaRoleStore : GalviZaRoleStore<GalviZaUser>
{
    /// <inheritdoc />
    public GalviZaRoleStore(GalviZaDbContext context,
        IdentityErrorDescriber describer = null) : base(context, describer)
    {
    }
}

/// <summary>
///     The GalviZa microsoft EntityFrameworkCore role store.
/// </summary>
/// <typeparam name="TUser">IApplicationUser.</typeparam>
/// <seealso
///     cref="RoleStore{GalviZaRole, GalviZaDbContext, string, GalviZaUserRole, IdentityRoleClaim{string}}" />
public class GalviZaRoleStore<TUser> : RoleStore<GalviZaRole, GalviZaDbContext<TUser>, string,
    GalviZaUserRole, IdentityRoleClaim<string>>
    where TUser : GalviZaUser
{
    /// <inheritdoc />
    public GalviZaRoleStore(GalviZaDbContext<TUser> context,
        IdentityErrorDescriber describer = null) : base(context,
        describer)
    {
        if (context is null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        // With auto-save off, CreateAsync and UpdateAsync add or mark the role in the context
        // without saving, so the caller must call SaveChanges on the context, which lets several
        // changes be committed together.
        AutoSaveChanges = false;
    }

    /// <inheritdoc />
    public override Task<IdentityResult> CreateAsync(GalviZaRole role,
        CancellationToken cancellationToken = new CancellationToken())
    {
        // Disposal is checked before the token, so a disposed store throws ObjectDisposedException
        // even if the token is also cancelled.
        ThrowIfCancelledOrDisposed(cancellationToken);

        if (role is null)
        {
            throw new ArgumentNullException(nameof(role));
        }

        // The null check above gives a named ArgumentNullException before any work is handed to
        // the base store.
        return base.CreateAsync(role, cancellationToken);
    }

    /// <inheritdoc />
    public override Task<IdentityResult> UpdateAsync(GalviZaRole role,
        CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfCancelledOrDisposed(cancellationToken);

        if (role is null)
        {
            throw new ArgumentNullException(nameof(role));
        }

        return base.UpdateAsync(role, cancellationToken);
    }

    /// <inheritdoc />
    public override Task<GalviZaRole> FindByIdAsync(string roleId,
        CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfCancelledOrDisposed(cancellationToken);

        if (roleId == null)
        {
            throw new ArgumentNullException(nameof(roleId));
        }

        // Matches the Id exactly and yields null, not an exception, when no role has that id.
        return Roles.FirstOrDefaultAsync(u => u.Id == roleId, cancellationToken);
    }

    /// <inheritdoc />
    public override Task<GalviZaRole> FindByNameAsync(string normalizedRoleName,
        CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfCancelledOrDisposed(cancellationToken);

        if (normalizedRoleName == null)
        {
            throw new ArgumentNullException(nameof(normalizedRoleName));
        }

        // The value is compared as given, so callers must pass the already-normalized name; a raw
        // display name matches only if it happens to equal the stored normalized value.
        return Roles.FirstOrDefaultAsync(x => x.NormalizedName == normalizedRoleName, cancellationToken);
    }

    /// <inheritdoc />
    protected override IdentityRoleClaim<string> CreateRoleClaim(GalviZaRole role, Claim claim)
    {
        // The role must already carry its Id; GalviZaRole's constructor assigns a new Guid string,
        // so a freshly built role is ready here.
        return new IdentityRoleClaim<string>
        {
            RoleId = role.Id,
            ClaimType = claim.Type,
            ClaimValue = claim.Value
        };
    }

    /// <summary>
    /// Shared by every override so each one fails fast in the same order before touching the
    /// context.
    /// </summary>
    private void ThrowIfCancelledOrDisposed(CancellationToken cancellationToken)
    {
        ThrowIfDisposed();
        cancellationToken.ThrowIfCancellationRequested();
    }
}
