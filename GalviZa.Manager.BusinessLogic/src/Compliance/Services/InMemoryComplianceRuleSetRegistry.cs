using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services;

/// <inheritdoc/>
/// <remarks>
/// Rule sets are loaded from all registered <see cref="IComplianceRuleSetProvider{TClient}"/> implementations when
/// this service is constructed. Each provider is responsible for describing and evaluating one rule set based on the
/// security standard it enforces.
/// </remarks>
public class InMemoryComplianceRuleSetRegistry<TClient> : IComplianceRuleSetRegistry<TClient>
{
    /// <summary>
    /// Keys are ID and version pairs, so several versions of one rule set can be registered side by
    /// side.
    /// </summary>
    private readonly Dictionary<(string Id, string Version), ComplianceRuleSet> ruleSets = [];
    private readonly Dictionary<(string Id, string Version), IComplianceRuleSetProvider<TClient>> providers =
        [];
    private readonly RuleSetRef? builtInDefault;

    /// <param name="builtInDefaultId">The ID of the rule set to use when a client does not specify one and no server default is configured.</param>
    /// <param name="builtInDefaultVersion">The version of the rule set to use when a client does not specify one and no server default is configured.</param>
    public InMemoryComplianceRuleSetRegistry(
        IEnumerable<IComplianceRuleSetProvider<TClient>> providers,
        string? builtInDefaultId = null,
        string? builtInDefaultVersion = null)
    {
        foreach (var provider in providers)
        {
            var ruleSet = provider.GetRuleSet();
            // A duplicate ID and version pair stops construction. The check runs before the
            // provider is stored, so both dictionaries always hold the same keys.
            if (!ruleSets.TryAdd((ruleSet.RuleSetId, ruleSet.Version), ruleSet))
            {
                throw new InvalidOperationException(
                    $"A compliance rule set with ID '{ruleSet.RuleSetId}' and version '{ruleSet.Version}' is already registered.");
            }

            this.providers.Add((ruleSet.RuleSetId, ruleSet.Version), provider);
        }

        // Both parts are needed. If only one is given, there is no built-in default. The reference
        // is not checked against the registered rule sets.
        builtInDefault = builtInDefaultId != null && builtInDefaultVersion != null
            ? new RuleSetRef(builtInDefaultId, builtInDefaultVersion)
            : null;
    }

    /// <inheritdoc/>
    public IReadOnlyList<ComplianceRuleSet> GetAll() => [.. ruleSets.Values];

    /// <inheritdoc/>
    public ComplianceRuleSet? Find(string ruleSetId, string version) =>
        ruleSets.TryGetValue((ruleSetId, version), out var rs) ? rs : null;

    /// <inheritdoc/>
    public IComplianceRuleSetProvider<TClient>? FindProvider(string ruleSetId, string version) =>
        providers.TryGetValue((ruleSetId, version), out var p) ? p : null;

    /// <inheritdoc/>
    public bool Exists(RuleSetRef ruleSetRef) =>
        ruleSets.ContainsKey((ruleSetRef.RuleSetId, ruleSetRef.Version));

    /// <inheritdoc/>
    public RuleSetRef? GetBuiltInDefault() => builtInDefault;
}
