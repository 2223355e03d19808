/*
 * Describes one rule set's documentation summary as returned to API callers.
 */
namespace GalviZa.Manager.UI.Models.Compliance;

public record RuleSetSummaryDto(
    string RuleSetId,
    string Version,
    string DisplayName,
    string Summary,
    DateTime LastUpdatedUtc,
    string? SpecificationLink = null);
