namespace Cydetra.CustomIdentity.Interfaces;

/// <summary>
/// A claim held by a user or a role.
/// </summary>
public interface ISSOClaim
{
    int Id { get; set; }

    string ClaimType { get; set; }

    string ClaimValue { get; set; }
}
