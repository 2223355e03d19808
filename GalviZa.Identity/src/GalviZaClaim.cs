using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Identity;

/// <summary>
/// A grouping of claims with a parent type.
/// </summary>
public class GalviZaClaim : IdentityUserClaim<string>, ISSOClaim
{
    /// <summary>
    ///     Gets or sets the identity claim type navigation.
    /// </summary>
    public GalviZaClaimType ClaimTypeNav { get; set; }
}
