using Cydetra.CustomIdentity.Interfaces.Models;
using Cydetra.CustomIdentity.Models;

namespace Cydetra.CustomIdentity.Interfaces;

/// <summary>
/// Reads and writes the users of the identity store.
/// </summary>
public interface ISSOUserStore
{
    Task<ISSOUser> CreateUser(ISSOUser user);

    Task<ISSOUser> CreateUserWithPassword(ISSOUser user, string password);

    Task<bool> DoesUserExist(ISSOUser user);

    Task<ISSOUser> UpdateUser(ISSOUser user);

    /// <summary>
    /// Marks the user as deleted; HardDeleteUser removes it for good.
    /// </summary>
    Task DeleteUser(ISSOUser user);

    Task HardDeleteUser(ISSOUser user);

    Task<ISSOUser?> FindUserById(string userId);

    Task<ISSOUser?> FindUserByUserName(string userName);

    Task<ISSOUser> FindUserByEmail(string email);

    Task<bool> IsTOTPEnabled(ISSOUser user);

    Task<int> GetUsersCount();

    Task<FindUsersResult> FindUsers(UserSearch filters);

    Task<FindUsersWithRoleCollectionResult> FindUsersWithRolesAndClaims(UserSearch filters);

    Task<ISSOUser> RemoveFederatedLogin(ISSOUser user, string loginProvider, string providerKey);

    Task<IList<ISSOUserLoginInfo>> GetFederatedLogins(ISSOUser user);
}
