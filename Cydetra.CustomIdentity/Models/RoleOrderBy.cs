namespace Cydetra.CustomIdentity.Models;

/// <summary>
/// The order of a role list. RoleName and Name (the name the role list's callers send) are the
/// name ascending.
/// </summary>
public enum RoleOrderBy
{
    NameAscending,
    NameDescending,
    RoleName = NameAscending,
    Name = NameAscending
}
