using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services;

/// <summary>
/// Lightweight view of a compliance rule set returned by <see cref="IComplianceRuleSetSummaryService"/>.
/// </summary>
/// <param name="RuleSetId">Stable machine identifier (e.g. "IESO ASVS").</param>
/// <param name="Version">Version string (e.g. "1.0").</param>
/// <param name="DisplayName">Human-readable name.</param>
/// <param name="Summary">Brief description of what the rule set evaluates.</param>
/// <param name="LastUpdatedUtc">When this rule set package was last modified.</param>
/// <param name="SpecificationLink">Optional link to an external specification or standard document.</param>
public record ComplianceRuleSetSummary(
    string RuleSetId,
    string Version,
    string DisplayName,
    string Summary,
    DateTime LastUpdatedUtc,
    string? SpecificationLink = null);

/// <summary>
/// Provides lightweight summaries of the compliance rule sets registered for a client configuration type.
/// </summary>
public interface IComplianceRuleSetSummaryService
{
    /// <summary>
    /// Returns a summary for every registered rule set.
    /// </summary>
    Task<IReadOnlyList<ComplianceRuleSetSummary>> GetAllSummariesAsync();
}

/// <inheritdoc/>
/// <param name="registry">The rule set registry that supplies the available rule sets.</param>
public class ComplianceRuleSetSummaryService<TClient>(IComplianceRuleSetRegistry<TClient> registry)
    : IComplianceRuleSetSummaryService
{
    /// <inheritdoc/>
    public Task<IReadOnlyList<ComplianceRuleSetSummary>> GetAllSummariesAsync()
    {
        // Order is whatever the registry returns; nothing is sorted here.
        var ruleSets = registry.GetAll();
        var summaries = new List<ComplianceRuleSetSummary>();

        // Each summary copies fields from its rule set one for one. An empty registry gives an
        // empty list.
        summaries.AddRange(ruleSets.Select(rs => new ComplianceRuleSetSummary(
            rs.RuleSetId,
            rs.Version,
            rs.DisplayName,
            rs.Summary,
            rs.LastUpdatedUtc,
            rs.SpecificationLink)));

        // The work is synchronous, so an already completed task is returned. Callers get a
        // read-only wrapper and cannot change the list.
        return Task.FromResult<IReadOnlyList<ComplianceRuleSetSummary>>(summaries.AsReadOnly());
    }
}
