using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Compliance.RuleSets;

/// <summary>
/// Default rule-set provider that evaluates clients against rule-based requirements.
/// </summary>
/// <typeparam name="TClient">Client type evaluated for compliance.</typeparam>
public abstract class DefaultComplianceRuleSetProvider<TClient> : ComplianceRuleSetProvider<TClient>
{
    private readonly ILogger<DefaultComplianceRuleSetProvider<TClient>> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="DefaultComplianceRuleSetProvider{TClient}"/> class.
    /// </summary>
    /// <param name="logger">Diagnostics logger for rule-set validation and evaluation failures.</param>
    protected DefaultComplianceRuleSetProvider(ILogger<DefaultComplianceRuleSetProvider<TClient>> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Gets the configured rule definitions.
    /// </summary>
    protected abstract IReadOnlyList<ComplianceRule<TClient>> Rules { get; }

    /// <inheritdoc />
    /// <remarks>
    /// Checks that no configured rule has an empty <see cref="ComplianceRule{TClient}.RuleId"/> and that no two rules
    /// share the same <see cref="ComplianceRule{TClient}.RuleId"/>. Duplicate rule IDs would produce duplicate rule names
    /// in export output and make per-client results ambiguous to interpret.
    /// </remarks>
    public override IReadOnlyList<string> StartupRuleValidation()
    {
        var ruleSet = GetRuleSet();
        var problems = new List<string>();
        // The comparison is ordinal, so IDs that differ only in letter case, such as "R1" and
        // "r1", count as distinct and are not reported.
        var seenRuleIds = new HashSet<string>(StringComparer.Ordinal);

        foreach (var rule in Rules)
        {
            // Null or whitespace IDs are reported but never added to the set. Three blank IDs give
            // three empty-ID problems and no duplicate problem.
            if (string.IsNullOrWhiteSpace(rule.RuleId))
            {
                problems.Add($"Rule in rule set '{ruleSet.RuleSetId}@{ruleSet.Version}' has an empty RuleId.");
            }
            else if (!seenRuleIds.Add(rule.RuleId))
            {
                problems.Add($"Duplicate RuleId '{rule.RuleId}' found in rule set '{ruleSet.RuleSetId}@{ruleSet.Version}'.");
            }
        }

        // An empty list means the rule set passed. All problems are collected rather than stopping
        // at the first one.
        return problems;
    }

    /// <inheritdoc />
    public override List<ComplianceRuleResult> EvaluateRules(ComplianceClientSnapshot<TClient> clientSnapshot)
    {
        var results = new List<ComplianceRuleResult>();
        foreach (var rule in Rules)
        {
            var context = new ComplianceRuleEvaluationContext<TClient>(
                rule,
                clientSnapshot.ClientTypeGrouping,
                clientSnapshot.Client);

            // Inapplicable rules still produce a result, so the returned list always has one entry
            // per rule, in Rules order.
            if (!IsApplicable(rule, context))
            {
                results.Add(new ComplianceRuleResult
                {
                    RuleName = rule.RuleId,
                    Result = ComplianceResultLevel.NotApplicable,
                    Reason = rule.Reason,
                    LearnMoreUrl = rule.LearnMoreUrl
                });

                continue;
            }

            var result = EvaluateRule(rule, context);
            results.Add(new ComplianceRuleResult
            {
                RuleName = rule.RuleId,
                Result = result,
                Reason = rule.Reason,
                LearnMoreUrl = rule.LearnMoreUrl
            });
        }

        return results;
    }

    private bool IsApplicable(ComplianceRule<TClient> rule, ComplianceRuleEvaluationContext<TClient> context)
    {
        try
        {
            return rule.IsApplicable(context);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Applicability check for compliance rule {RuleId} threw an exception.", rule.RuleId);
            // If the applicability check throws, the rule counts as applicable, so it is still
            // evaluated instead of silently dropping out. If its validator also throws, the result
            // is ConfigurationError.
            return true;
        }
    }

    private ComplianceResultLevel EvaluateRule(ComplianceRule<TClient> rule, ComplianceRuleEvaluationContext<TClient> context)
    {
        bool meetsRequirement;
        try
        {
            meetsRequirement = rule.MeetsRequirement(context);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Validator for compliance rule {RuleId} threw an exception.", rule.RuleId);
            // Validator exceptions are caught per rule, so one broken rule yields
            // ConfigurationError without stopping the rules after it.
            return ComplianceResultLevel.ConfigurationError;
        }

        // A failed check reports the rule's own ResultLevel, for example NonCompliant or
        // Recommendation.
        return meetsRequirement ? ComplianceResultLevel.Compliant : rule.ResultLevel;
    }
}
