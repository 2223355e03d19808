namespace Cydetra.CustomIdentity.Models;

/// <summary>
/// The advanced options of a user search.
/// </summary>
public class AdvancedFilters
{
    /// <summary>
    /// Reads the options from a query string: "claims" searches on claim values too, and
    /// "collections" loads the users' claims; null sets neither.
    /// </summary>
    public AdvancedFilters(string filters)
    {
        SearchOnClaimValue = filters?.Contains("claims", StringComparison.OrdinalIgnoreCase) ?? false;
        IncludeClaims = filters?.Contains("collections", StringComparison.OrdinalIgnoreCase) ?? false;
    }

    public bool SearchOnClaimValue { get; set; }

    public bool IncludeClaims { get; set; }
}
