namespace Cydetra.CustomIdentity.Models;

/// <summary>
/// The order of a role list. RoleName is the name ascending.
/// </summary>
public enum RoleOrderBy
{
    NameAscending,
    NameDescending,
    RoleName = NameAscending
}
