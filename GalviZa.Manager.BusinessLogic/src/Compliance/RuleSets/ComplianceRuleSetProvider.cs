using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Compliance.Services;

namespace GalviZa.Manager.BusinessLogic.Compliance.RuleSets;

/// <summary>
/// Base implementation for compliance rule set providers.
/// Provides common infrastructure while allowing product-specific rule sets to implement their own validation logic.
/// </summary>
/// <typeparam name="TClient">Client type evaluated for compliance (for example, SamlServiceProviderRuntime or OidcClientCredentials).</typeparam>
public abstract class ComplianceRuleSetProvider<TClient> : IComplianceRuleSetProvider<TClient>
{
    /// <summary>
    /// Stable rule-set identifier for this provider.
    /// </summary>
    protected abstract string RuleSetIdValue { get; }

    /// <summary>
    /// Version identifier for this rule set.
    /// </summary>
    protected abstract string VersionValue { get; }

    /// <summary>
    /// Display name shown in UI rule-set information and export headers.
    /// </summary>
    protected abstract string DisplayNameValue { get; }

    /// <summary>
    /// Human-readable summary of rule-set intent.
    /// </summary>
    protected abstract string SummaryValue { get; }

    /// <summary>
    /// Optional link to the published specification for this rule set.
    /// </summary>
    protected virtual string? SpecificationLinkValue => null;

    /// <summary>
    /// UTC timestamp indicating when this rule set was last updated.
    /// </summary>
    protected abstract DateTime LastUpdatedUtcValue { get; }

    /// <summary>
    /// Evaluates compliance rules for a client and returns one result per rule.
    /// Implementations should project the minimum client data they need into
    /// <paramref name="clientSnapshot"/>.
    /// </summary>
    /// <param name="clientSnapshot">Rule-set-specific compliance snapshot of the client.</param>
    /// <returns>Rule evaluation results.</returns>
    public abstract List<ComplianceRuleResult> EvaluateRules(ComplianceClientSnapshot<TClient> clientSnapshot);

    /// <summary>
    /// By default performs no startup rule validation.
    /// </summary>
    public virtual IReadOnlyList<string> StartupRuleValidation() => Array.Empty<string>();

    /// <summary>
    /// Returns the rule set metadata and rules.
    /// </summary>
    /// <returns>The rule set definition.</returns>
    public ComplianceRuleSet GetRuleSet()
    {
        // Each call builds a new ComplianceRuleSet from the overridden metadata properties, so
        // every caller gets its own instance. SpecificationLink stays null unless a subclass
        // overrides SpecificationLinkValue. DefaultComplianceRuleSetProvider calls this during
        // startup validation to label its problem messages as RuleSetId@Version, so those two
        // values should stay stable and identifiable.
        return new ComplianceRuleSet
        {
            RuleSetId = RuleSetIdValue,
            Version = VersionValue,
            DisplayName = DisplayNameValue,
            Summary = SummaryValue,
            SpecificationLink = SpecificationLinkValue,
            LastUpdatedUtc = LastUpdatedUtcValue
        };
    }
}
