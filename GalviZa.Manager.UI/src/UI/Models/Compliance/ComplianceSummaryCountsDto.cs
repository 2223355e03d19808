/*
 * Tallies of a client's setting results across five outcome categories.
 */
namespace GalviZa.Manager.UI.Models.Compliance;


public record ComplianceSummaryCountsDto(
    int NonCompliant,
    int Recommendation,
    int Compliant,
    int NotApplicable,
    int ConfigurationError);
