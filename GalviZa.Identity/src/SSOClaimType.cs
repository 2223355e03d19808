using System.Collections.Generic;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Identity;

/// <summary>
/// A claim type as the stores hand it in and out.
/// </summary>
public class SSOClaimType : ISSOClaimType
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string NormalizedName { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public bool IsRequired { get; set; }

    public bool IsReserved { get; set; }

    public bool IsUserEditable { get; set; }

    public SSOClaimValueType ValueType { get; set; }

    public string RegularExpressionValidationRule { get; set; }

    public string RegularExpressionValidationFailureDescription { get; set; }

    public string ConcurrencyStamp { get; set; }

    /// <summary>
    /// Starts empty, so readers need no null check unless a caller assigns null.
    /// </summary>
    public IEnumerable<string> AllowedValues { get; set; } = new List<string>();
}
