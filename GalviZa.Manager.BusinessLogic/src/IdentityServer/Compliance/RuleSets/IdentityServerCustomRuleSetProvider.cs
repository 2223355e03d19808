/*
 * Custom compliance rule set for DuendeClient, identified as "custom" at version "1.0". Its
 * evaluation ignores the client snapshot and returns the same two results on every call: one
 * non-compliant and one recommendation, marked in their comments as demonstrations.
 */
using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Compliance.RuleSets;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.IdentityServer.Compliance.RuleSets;

public class IdentityServerCustomRuleSetProvider : ComplianceRuleSetProvider<DuendeClient>
{
    protected override string RuleSetIdValue => "custom";
    protected override string VersionValue => "1.0";
    protected override string DisplayNameValue => "Custom Rules";
    protected override string SummaryValue => "Custom compliance rules.";
    protected override DateTime LastUpdatedUtcValue => new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Returns a new list on each call, so callers may modify it; the clientSnapshot argument is
    /// not read.
    /// </summary>
    public override List<ComplianceRuleResult> EvaluateRules(ComplianceClientSnapshot<DuendeClient> clientSnapshot)
    {
        var results = new List<ComplianceRuleResult>();

        // Example: fail rule demonstration
        results.Add(new ComplianceRuleResult()
        {
            Result = ComplianceResultLevel.NonCompliant,
            RuleName = "Fail",
            Reason = "This rule is designed to always fail."
        });

        // Example: recommendation rule demonstration
        results.Add(new ComplianceRuleResult()
        {
            Result = ComplianceResultLevel.Recommendation,
            RuleName = "Recommendation",
            Reason = "This rule is designed to always recommend."
        });

        // Holds exactly two results, in fixed order: NonCompliant first, then Recommendation.
        return results;
    }
}
