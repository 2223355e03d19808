using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Compliance.Services;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Compliance.Startup;

/// <summary>
/// Validates all registered compliance rule sets at startup and logs any problems as startup errors.
/// </summary>
/// <typeparam name="TClient">The client type represented by the configured compliance rule set implementation.</typeparam>
public class ComplianceRuleSetStartupValidator<TClient> : IComplianceRuleSetStartupValidator
{
    private readonly IComplianceRuleSetRegistry<TClient> _registry;
    private readonly IEnumerable<IComplianceRuleSetProvider<TClient>> _providers;
    private readonly ILogger<ComplianceRuleSetStartupValidator<TClient>> _logger;

    public ComplianceRuleSetStartupValidator(
        IComplianceRuleSetRegistry<TClient> registry,
        IEnumerable<IComplianceRuleSetProvider<TClient>> providers,
        ILogger<ComplianceRuleSetStartupValidator<TClient>> logger)
    {
        _registry = registry;
        _providers = providers;
        _logger = logger;
    }

    /// <summary>
    /// Validates all currently registered rule sets and their contained rules.
    /// Returns the list of validation errors, which is empty when no errors were found.
    /// </summary>
    public IReadOnlyList<string> Validate()
    {
        // A missing registry counts as an empty catalogue, so catalogue checks report nothing and
        // only provider checks can fail.
        var ruleSets = _registry?.GetAll() ?? Array.Empty<ComplianceRuleSet>();
        var errors = ValidateRuleSets(ruleSets);

        // Every provider runs even when catalogue errors were found, so all problems show up in
        // one startup log.
        foreach (var provider in _providers)
        {
            errors.AddRange(provider.StartupRuleValidation());
        }

        // The count is read again from the registry, so it is the registered total rather than how
        // many sets passed.
        LogValidationResult(errors, _registry?.GetAll().Count ?? 0);

        return errors;
    }

    /// <summary>
    /// Validates the supplied rule sets.
    /// Returns the list of validation errors, which is empty when no errors were found.
    /// </summary>
    public IReadOnlyList<string> Validate(IEnumerable<ComplianceRuleSet> ruleSets)
    {
        var errors = ValidateRuleSets(ruleSets);
        // The count appears only in the success message, so zero is passed when errors exist.
        LogValidationResult(errors, errors.Count == 0 ? _registry?.GetAll().Count ?? 0 : 0);
        return errors;
    }

    private static List<string> ValidateRuleSets(IEnumerable<ComplianceRuleSet> ruleSets)
    {
        var errors = new List<string>();
        var seenPairs = new Dictionary<(string, string), int>();

        foreach (var ruleSet in ruleSets)
        {
            // An empty RuleSetId or Version skips the remaining checks, including duplicate
            // detection, because the pair key would be meaningless.
            if (string.IsNullOrWhiteSpace(ruleSet.RuleSetId))
            {
                errors.Add($"Rule set with DisplayName '{ruleSet.DisplayName}' has an empty RuleSetId.");
                continue;
            }

            if (string.IsNullOrWhiteSpace(ruleSet.Version))
            {
                errors.Add($"Rule set '{ruleSet.RuleSetId}' has an empty Version.");
                continue;
            }

            // An empty DisplayName is reported, but the set is still checked for duplicates.
            if (string.IsNullOrWhiteSpace(ruleSet.DisplayName))
            {
                errors.Add($"Rule set '{ruleSet.RuleSetId}@{ruleSet.Version}' has an empty DisplayName.");
            }

            var key = (ruleSet.RuleSetId, ruleSet.Version);
            // Tuple keys compare strings ordinally, so "A@1" and "a@1" are distinct. Each extra
            // copy adds one error: three "a@1" entries give two errors.
            if (!seenPairs.TryAdd(key, 1))
            {
                errors.Add($"Duplicate rule set found: '{ruleSet.RuleSetId}@{ruleSet.Version}'. Each (RuleSetId, Version) pair must be unique.");
            }
        }

        return errors;
    }

    private void LogValidationResult(IReadOnlyCollection<string> errors, int ruleSetCount)
    {
        if (errors.Count > 0)
        {
            // Log each error at startup so it is clearly visible to operators.
            foreach (var error in errors)
            {
                _logger.LogError("Compliance rule set startup validation error: {Error}", error);
            }
        }
        else
        {
            _logger.LogInformation("Compliance rule set startup validation passed. {Count} rule set(s) loaded.", ruleSetCount);
        }
    }
}
