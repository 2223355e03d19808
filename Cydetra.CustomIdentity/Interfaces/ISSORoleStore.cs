using Cydetra.CustomIdentity.Models;

namespace Cydetra.CustomIdentity.Interfaces;

/// <summary>
/// Reads and writes the roles of the identity store and their members.
/// </summary>
public interface ISSORoleStore
{
    Task<ISSORole> CreateRole(ISSORole role);

    Task DeleteRole(ISSORole role);

    Task<ISSORole> GetRoleById(string id);

    Task<ISSORole> UpdateRole(ISSORole role);

    Task<IEnumerable<ISSORole>> Get(RoleSearchFilter filter);

    Task AddUsersToRole(ISSORole role, IEnumerable<ISSOUser> users);

    Task RemoveUsersFromRole(ISSORole role, IEnumerable<ISSOUser> users);

    /// <summary>
    /// The roles are given as strings here, while AddUsersToRole takes role objects.
    /// </summary>
    Task AddUserToRoles(ISSOUser user, IEnumerable<string> roles);

    Task RemoveUserFromRoles(ISSOUser user, IEnumerable<string> roles);

    /// <summary>
    /// The users are given as strings, while AddUsersToRole and RemoveUsersFromRole take user
    /// objects.
    /// </summary>
    Task AddAndRemoveUsers(ISSORole role, IEnumerable<string> usersToAdd, IEnumerable<string> usersToRemove);

    /// <summary>
    /// Query may be null.
    /// </summary>
    Task<FindUsersResult> GetUsersByRole(string roleId, IPagination pagination, string? query);

    Task<IEnumerable<ISSORole>> FindRolesByUser(ISSOUser user);

    /// <summary>
    /// SearchTerm may be null.
    /// </summary>
    Task<FindUsersWithRoleStatusResult> FindUsersWithRoleStatus(string roleId, string? searchTerm, UserState userState, IPagination pagination);
}
