using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Compliance.Models;

/// <summary>
/// Compliance evaluation output for one client.
/// </summary>
public record ClientComplianceResult
{
    /// <summary>
    /// Gets the administration identifier for the SAML service provider or OIDC client.
    /// </summary>
    public string Id { get; init; } = string.Empty;

    /// <summary>
    /// Gets the active runtime client identifier.
    /// </summary>
    public required string ClientId { get; init; }

    /// <summary>
    /// Gets the display name for the client (Name for SAML service providers, ClientName for OIDC client credentials).
    /// </summary>
    public string? ClientName { get; init; }

    /// <summary>
    /// Effective rule-set reference for this client.
    /// Uses <c>none</c> when compliance is disabled or no rule set is applied.
    /// </summary>
    public RuleSetRef? EffectiveRuleSetRef { get; init; }

    /// <summary>
    /// Indicates whether validation is disabled for this client (OnlyAlerts / Disabled).
    /// </summary>
    public bool ValidationDisabled { get; init; }

    /// <summary>
    /// Collection of rule results for this client.
    /// </summary>
    public IReadOnlyList<ComplianceRuleResult> RuleResults { get; init; } = [];

    /// <summary>
    /// Computed summary counts from rule results.
    /// </summary>
    public ComplianceSummaryCounts SummaryCounts { get; init; } = new();
}
