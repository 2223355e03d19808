using Cydetra.CustomIdentity.Models;

namespace Cydetra.CustomIdentity.Interfaces.Models;

/// <summary>
/// What a user search asks for: the text to match, the user states, the page and the advanced
/// filters.
/// </summary>
public class UserSearch
{
    public string ToMatch { get; set; }

    public UserState UserState { get; set; }

    public IPagination Pagination { get; set; }

    public AdvancedFilters AdvancedFilters { get; set; }
}
