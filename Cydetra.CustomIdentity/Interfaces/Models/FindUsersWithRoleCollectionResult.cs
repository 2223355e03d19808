namespace Cydetra.CustomIdentity.Interfaces.Models;

/// <summary>
/// One page of users with their roles, and the count of all users that match.
/// </summary>
public class FindUsersWithRoleCollectionResult
{
    public FindUsersWithRoleCollectionResult(IEnumerable<UserWithRoleCollection> results, int totalUsers)
    {
        Results = results;
        TotalUsers = totalUsers;
    }

    public IEnumerable<UserWithRoleCollection> Results { get; }

    public int TotalUsers { get; }
}
