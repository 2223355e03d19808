// ReSharper disable UnusedAutoPropertyAccessor.Global
namespace GalviZa.Identity;

/// <summary>
/// List of values for an enum claim.
/// </summary>
public class GalviZaEnumClaimTypeValue
{
    /// <summary>
    ///     Gets or sets the claim type identifier.
    /// </summary>
    public string ClaimTypeId { get; set; }

    /// <summary>
    ///     Gets or sets the value.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    ///     Gets or sets the claim type.
    /// </summary>
    public GalviZaClaimType ClaimType { get; set; }
}
