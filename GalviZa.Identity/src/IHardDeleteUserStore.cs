using Microsoft.AspNetCore.Identity;

namespace GalviZa.Identity;

/// <summary>
/// Hard deletion is crucial for GDPR data clean up in some cases.
/// </summary>
public interface IHardDeleteUserStore<TUser>
    where TUser : GalviZaUser
{
    /// <summary>
    /// Permanently removes the user and returns an IdentityResult
    /// describing the outcome of the delete.
    /// </summary>
    Task<IdentityResult> HardDeleteAsync(TUser user, CancellationToken cancellationToken);
}
