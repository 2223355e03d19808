using Cydetra.CustomIdentity.Interfaces;

namespace Cydetra.CustomIdentity.Models;

/// <summary>
/// A user and whether it holds the role that was asked about.
/// </summary>
public class UserWithRoleStatus
{
    public UserWithRoleStatus(ISSOUser user, bool isInRole)
    {
        User = user;
        IsInRole = isInRole;
    }

    public ISSOUser User { get; }

    public bool IsInRole { get; }
}
