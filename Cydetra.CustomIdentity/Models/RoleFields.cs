namespace Cydetra.CustomIdentity.Models;

/// <summary>
/// The fields of a role that a search fills. The Role* names and Users are the same fields under
/// the names that some callers use.
/// </summary>
public enum RoleFields
{
    Id,
    Name,
    NormalizedName,
    Description,
    ConcurrencyStamp,
    RoleUsersFields,
    ID = Id,
    RoleId = Id,
    RoleName = Name,
    NormalizedRoleName = NormalizedName,
    RoleDescription = Description,
    Users = RoleUsersFields
}
