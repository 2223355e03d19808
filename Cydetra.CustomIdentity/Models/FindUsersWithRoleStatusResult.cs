namespace Cydetra.CustomIdentity.Models;

/// <summary>
/// One page of users with their status in a role, and the count of all users that match.
/// </summary>
public class FindUsersWithRoleStatusResult
{
    public FindUsersWithRoleStatusResult(IEnumerable<UserWithRoleStatus> results, int totalUsers)
    {
        Results = results;
        TotalUsers = totalUsers;
    }

    public IEnumerable<UserWithRoleStatus> Results { get; }

    public int TotalUsers { get; }
}
