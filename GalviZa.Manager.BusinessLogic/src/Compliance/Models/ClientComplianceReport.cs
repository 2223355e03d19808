using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Compliance.Models;

/// <summary>
/// Top-level compliance payload for product client compliance exports.
/// Each property holds the client results grouped by worst-case rule outcome.
/// </summary>
public record ClientComplianceReport
{
    /// <summary>
    /// Clients whose worst result is <see cref="ComplianceResultLevel.NonCompliant"/>.
    /// Contains at least one <see cref="ComplianceResultLevel.NonCompliant"/> rule result.
    /// </summary>
    public IReadOnlyList<ClientComplianceResult> NonCompliantClients { get; init; } = [];

    /// <summary>
    /// Clients whose worst result is <see cref="ComplianceResultLevel.Recommendation"/>.
    /// Contains at least one <see cref="ComplianceResultLevel.Recommendation"/> rule result and no
    /// <see cref="ComplianceResultLevel.NonCompliant"/> or <see cref="ComplianceResultLevel.ConfigurationError"/> results.
    /// </summary>
    public IReadOnlyList<ClientComplianceResult> RecommendationClients { get; init; } = [];

    /// <summary>
    /// Clients whose worst result is <see cref="ComplianceResultLevel.Compliant"/> or <see cref="ComplianceResultLevel.NotApplicable"/>,
    /// or that have no rule results at all.
    /// </summary>
    public IReadOnlyList<ClientComplianceResult> CompliantClients { get; init; } = [];

    /// <summary>
    /// Clients whose worst result is <see cref="ComplianceResultLevel.ConfigurationError"/> and that are not
    /// otherwise classified as <see cref="NonCompliantClients"/> or <see cref="RecommendationClients"/>.
    /// </summary>
    public IReadOnlyList<ClientComplianceResult> NotEvaluatedClients { get; init; } = [];
}
