namespace GalviZa.Manager.BusinessLogic.Compliance.Models;

/// <summary>
/// Summary counts for one client across all evaluated rules.
/// </summary>
public record ComplianceSummaryCounts
{
    /// <summary>
    /// Count of <see cref="ComplianceResultLevel.NonCompliant"/> results.
    /// </summary>
    public int NonCompliant { get; init; }

    /// <summary>
    /// Count of <see cref="ComplianceResultLevel.Recommendation"/> results.
    /// </summary>
    public int Recommendation { get; init; }

    /// <summary>
    /// Count of <see cref="ComplianceResultLevel.Compliant"/> results.
    /// </summary>
    public int Compliant { get; init; }

    /// <summary>
    /// Count of <see cref="ComplianceResultLevel.NotApplicable"/> results.
    /// </summary>
    public int NotApplicable { get; init; }

    /// <summary>
    /// Count of <see cref="ComplianceResultLevel.ConfigurationError"/> results.
    /// </summary>
    public int ConfigurationError { get; init; }
}
