namespace Cydetra.CustomIdentity.Interfaces.Models;

/// <summary>
/// A user together with the roles it holds.
/// </summary>
public class UserWithRoleCollection
{
    public UserWithRoleCollection(ISSOUser user, IEnumerable<ISSORole> roles)
    {
        User = user;
        Roles = roles;
    }

    public ISSOUser User { get; }

    public IEnumerable<ISSORole> Roles { get; }
}
