namespace Cydetra.CustomIdentity.Enums;

/// <summary>
/// The order of a user list.
/// </summary>
public enum UserOrderBy
{
    UserNameAscending,
    UserNameDescending,
    NameAscending,
    NameDescending,
    EmailAscending,
    EmailDescending
}
