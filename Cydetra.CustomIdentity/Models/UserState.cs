namespace Cydetra.CustomIdentity.Models;

/// <summary>
/// The user states a search selects. Two states with the same flags are equal, so a state can key
/// a dictionary.
/// </summary>
public record UserState
{
    public UserState(bool active = false, bool blocked = false, bool deleted = false)
    {
        Active = active;
        Blocked = blocked;
        Deleted = deleted;
    }

    /// <summary>
    /// Reads the words "active", "blocked" and "deleted" (any case, any separator) from a query
    /// string such as "active blocked"; null or none of them selects no state.
    /// </summary>
    public UserState(string state)
        : this(Has(state, "active"), Has(state, "blocked"), Has(state, "deleted"))
    {
    }

    public bool Active { get; }

    public bool Blocked { get; }

    public bool Deleted { get; }

    private static bool Has(string text, string word) =>
        text?.Contains(word, StringComparison.OrdinalIgnoreCase) ?? false;
}
