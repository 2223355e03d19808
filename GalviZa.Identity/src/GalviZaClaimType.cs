using System.Collections.Generic;

namespace GalviZa.Identity;

/// <summary>
/// A grouping of claims with a parent type.
/// </summary>
public class GalviZaClaimType
{
    /// <summary>
    ///     Gets or sets the identifier.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    ///     Gets or sets the name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    ///     Gets or sets the name of the normalized.
    /// </summary>
    public string NormalizedName { get; set; }

    /// <summary>
    ///     Gets or sets the display name.
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    ///     Gets or sets the description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether this <see cref="GalviZaClaimType" /> is required.
    /// </summary>
    public bool Required { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether this <see cref="GalviZaClaimType" /> is reserved.
    /// </summary>
    public bool Reserved { get; set; }

    /// <summary>
    ///     Gets or sets the type of the value.
    /// </summary>
    public GalviZaClaimValueType ValueType { get; set; }

    /// <summary>
    ///     Gets or sets a typeof value test rule.
    /// </summary>
    public string Rule { get; set; }

    /// <summary>
    ///     Gets or sets a typeof value test validation failure description.
    /// </summary>
    public string RuleValidationFailureDescription { get; set; }

    /// <summary>
    ///     Gets or sets the concurrency stamp.
    /// </summary>
    public string ConcurrencyStamp { get; set; }

    /// <summary>
    ///     Gets or sets if the claim Is editable in the admin UI.
    /// </summary>
    public bool UserEditable { get; set; }

    /// <summary>
    ///     Gets or sets the allowed values.
    /// </summary>
    public IEnumerable<GalviZaEnumClaimTypeValue> AllowedValues { get; set; } =
        new List<GalviZaEnumClaimTypeValue>();

    /// <summary>
    ///     Gets or sets the claims.
    /// </summary>
    public IEnumerable<GalviZaClaim> Claims { get; set; } = new List<GalviZaClaim>();
}
