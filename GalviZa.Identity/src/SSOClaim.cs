using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Identity;

/// <summary>
/// A claim as the stores hand it in and out.
/// </summary>
public class SSOClaim : ISSOClaim
{
    public SSOClaim()
    {
    }

    public SSOClaim(string claimType, string claimValue)
    {
        ClaimType = claimType;
        ClaimValue = claimValue;
    }

    public int Id { get; set; }

    public string ClaimType { get; set; }

    public string ClaimValue { get; set; }
}
