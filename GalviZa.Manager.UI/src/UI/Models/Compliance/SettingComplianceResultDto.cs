/*
 * One rule's outcome as a string, with an optional reason and learn-more link.
 */
namespace GalviZa.Manager.UI.Models.Compliance;


public record SettingComplianceResultDto(
    string RuleName,
    string Result,
    string? Reason,
    string? LearnMoreUrl);
