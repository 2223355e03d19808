using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.RuleSets;

/// <summary>
/// Rule set provider for products that disable compliance validation.
/// </summary>
/// <typeparam name="TClient">Client type evaluated for compliance.</typeparam>
public class NoneRuleSetProvider<TClient> : ComplianceRuleSetProvider<TClient>
{
    /// <inheritdoc />
    protected override string RuleSetIdValue => "none";

    /// <inheritdoc />
    protected override string VersionValue => "1.0";

    /// <inheritdoc />
    protected override string DisplayNameValue => "None";

    /// <inheritdoc />
    protected override string SummaryValue => "Compliance validation is disabled. No rules are applied to this client.";

    /// <inheritdoc />
    protected override DateTime LastUpdatedUtcValue => new(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <inheritdoc />
    public override List<ComplianceRuleResult> EvaluateRules(ComplianceClientSnapshot<TClient> clientSnapshot)
    {
        // No rule results are produced for any client, so every summary count is zero. The report
        // model groups clients with no rule results under CompliantClients.
        return [];
    }
}
