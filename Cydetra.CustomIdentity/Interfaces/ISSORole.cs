namespace Cydetra.CustomIdentity.Interfaces;

/// <summary>
/// A role of the identity store with its claims.
/// </summary>
public interface ISSORole
{
    string Id { get; set; }

    string Name { get; set; }

    string Description { get; set; }

    /// <summary>
    /// A reserved role that an administrator may not change.
    /// </summary>
    bool NonEditable { get; set; }

    ICollection<ISSOClaim> Claims { get; set; }
}
