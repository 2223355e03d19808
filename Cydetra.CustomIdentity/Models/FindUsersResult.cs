using Cydetra.CustomIdentity.Interfaces;

namespace Cydetra.CustomIdentity.Models;

/// <summary>
/// One page of users, and the count of all users that match.
/// </summary>
public class FindUsersResult
{
    public FindUsersResult(IEnumerable<ISSOUser> results, int totalUsers)
    {
        Results = results;
        TotalUsers = totalUsers;
    }

    public IEnumerable<ISSOUser> Results { get; }

    public int TotalUsers { get; }
}
