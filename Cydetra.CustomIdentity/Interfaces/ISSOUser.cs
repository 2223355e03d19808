using Microsoft.AspNetCore.Identity;

namespace Cydetra.CustomIdentity.Interfaces;

/// <summary>
/// A user of the identity store, as the stores hand it in and out.
/// </summary>
public interface ISSOUser
{
    string Id { get; set; }

    string UserName { get; set; }

    string Email { get; set; }

    string SecurityStamp { get; set; }

    string ConcurrencyStamp { get; set; }

    bool TwoFactorEnabled { get; set; }

    DateTimeOffset? LockoutEnd { get; set; }

    bool LockoutEnabled { get; set; }

    string FirstName { get; set; }

    string LastName { get; set; }

    bool IsBlocked { get; set; }

    bool IsDeleted { get; set; }

    ICollection<ISSOClaim> Claims { get; }

    ICollection<IdentityUserLogin<string>> Logins { get; }

    ICollection<IdentityUserToken<string>> Tokens { get; }
}
