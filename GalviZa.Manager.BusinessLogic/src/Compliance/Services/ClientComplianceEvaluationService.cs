/*
 * Checks one client snapshot against the rule set chosen for it. The selection state is examined
 * first. The registry then resolves the rule set and its provider by id and version, the provider
 * evaluates the rules, and the results are tallied per level. Any failure to resolve becomes a
 * single ConfigurationError result instead of an exception. All work is synchronous and returned
 * as completed tasks.
 */
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services;

/// <summary>
/// Evaluates a single client against the rule set resolved for that client.
/// </summary>
public class ClientComplianceEvaluationService<TClient>(
    IComplianceRuleSetRegistry<TClient> registry,
    ILogger<ClientComplianceEvaluationService<TClient>> logger) : IClientComplianceEvaluationService<TClient>
{
    private readonly IComplianceRuleSetRegistry<TClient> _registry = registry;
    private readonly ILogger<ClientComplianceEvaluationService<TClient>> _logger = logger;

    /// <summary>
    /// Evaluates a client against its resolved rule set.
    /// </summary>
    public Task<ClientComplianceResult> Evaluate(ComplianceClientSnapshot<TClient> client, RuleSetSelectionState selectionState)
    {
        // This is checked before the disabled flag, so an unavailable selection reports a
        // configuration error even when validation is also disabled.
        if (selectionState.HasUnavailableSelection)
        {
            return Task.FromResult(BuildConfigurationErrorResult(client.ClientId));
        }

        if (selectionState.IsValidationDisabled)
        {
            // A disabled result sets no rule results or summary counts.
            return Task.FromResult(new ClientComplianceResult
            {
                ClientId = client.ClientId,
                ValidationDisabled = true,
                EffectiveRuleSetRef = null
            });
        }

        var selection = selectionState.EffectiveSelection;
        if (selection is null)
        {
            return Task.FromResult(BuildConfigurationErrorResult(client.ClientId));
        }

        // Both the rule set and its provider must resolve for the same id and version. A missing
        // rule set returns an error without logging, while a missing provider is logged.
        var ruleSet = _registry.Find(selection.RuleSetId, selection.Version);
        if (ruleSet is null)
        {
            return Task.FromResult(BuildConfigurationErrorResult(client.ClientId));
        }

        var provider = _registry.FindProvider(selection.RuleSetId, selection.Version);
        if (provider is null)
        {
            _logger.LogError("No provider is registered for compliance rule set {RuleSetId} version {Version}.", selection.RuleSetId, selection.Version);
            return Task.FromResult(BuildConfigurationErrorResult(client.ClientId));
        }

        var ruleResults = provider.EvaluateRules(client);

        return Task.FromResult(new ClientComplianceResult
        {
            ClientId = client.ClientId,
            EffectiveRuleSetRef = selection,
            ValidationDisabled = false,
            RuleResults = ruleResults,
            SummaryCounts = BuildCounts(ruleResults)
        });
    }

    /// <summary>
    /// The single placeholder rule result has an empty name, and ConfigurationError is set to 1 so
    /// the counts agree with the list.
    /// </summary>
    private static ClientComplianceResult BuildConfigurationErrorResult(string clientId)
        => new()
        {
            ClientId = clientId,
            ValidationDisabled = false,
            EffectiveRuleSetRef = null,
            RuleResults = new List<ComplianceRuleResult>
            {
                new()
                {
                    RuleName = string.Empty,
                    Result = ComplianceResultLevel.ConfigurationError,
                    Reason = "The configured rule set could not be resolved."
                }
            },
            SummaryCounts = new ComplianceSummaryCounts { ConfigurationError = 1 }
        };

    /// <summary>
    /// Counts each of the five levels separately. For example, NonCompliant, Compliant, Compliant
    /// gives NonCompliant 1, Compliant 2 and zero elsewhere.
    /// </summary>
    private static ComplianceSummaryCounts BuildCounts(List<ComplianceRuleResult> results)
        => new()
        {
            NonCompliant = results.Count(r => r.Result == ComplianceResultLevel.NonCompliant),
            Recommendation = results.Count(r => r.Result == ComplianceResultLevel.Recommendation),
            Compliant = results.Count(r => r.Result == ComplianceResultLevel.Compliant),
            NotApplicable = results.Count(r => r.Result == ComplianceResultLevel.NotApplicable),
            ConfigurationError = results.Count(r => r.Result == ComplianceResultLevel.ConfigurationError)
        };
}
