namespace GalviZa.Manager.BusinessLogic.Compliance.Models;

/// <summary>
/// Per-rule evaluation outcome.
/// </summary>
public record ComplianceRuleResult
{
    /// <summary>
    /// Unique, stable rule identifier (must not repeat across rule sets).
    /// </summary>
    public required string RuleName { get; init; }

    /// <summary>
    /// Evaluation outcome.
    /// </summary>
    public required ComplianceResultLevel Result { get; init; }

    /// <summary>
    /// Optional explanatory text shown in exports.
    /// </summary>
    public string? Reason { get; init; }

    /// <summary>
    /// Optional URL for additional guidance.
    /// </summary>
    public string? LearnMoreUrl { get; init; }
}
