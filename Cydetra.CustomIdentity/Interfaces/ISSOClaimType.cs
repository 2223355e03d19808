namespace Cydetra.CustomIdentity.Interfaces;

/// <summary>
/// A claim type: the name a claim is stored under and the rules for its values.
/// </summary>
public interface ISSOClaimType
{
    string Id { get; set; }

    string Name { get; set; }

    string NormalizedName { get; set; }

    string DisplayName { get; set; }

    string Description { get; set; }

    bool IsRequired { get; set; }

    bool IsReserved { get; set; }

    bool IsUserEditable { get; set; }

    SSOClaimValueType ValueType { get; set; }

    string RegularExpressionValidationRule { get; set; }

    string RegularExpressionValidationFailureDescription { get; set; }

    string ConcurrencyStamp { get; set; }

    /// <summary>
    /// The values an enum claim type allows.
    /// </summary>
    IEnumerable<string> AllowedValues { get; set; }
}
