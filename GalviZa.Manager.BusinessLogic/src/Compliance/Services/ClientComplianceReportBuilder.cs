using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services;

public class ClientComplianceReportBuilder : IClientComplianceReportBuilder
{
    /// <summary>
    /// Builds a compliance report by grouping client results into non-compliant, recommendation, compliant, and not-evaluated lists.
    /// NotApplicable rule results are excluded from all grouped output.
    /// </summary>
    /// <param name="results">The collection of client compliance results to group and sanitize before report generation.</param>
    /// <returns>A <see cref="ClientComplianceReport"/> containing the sanitized client results grouped by compliance status.</returns>
    public ClientComplianceReport Build(IEnumerable<ClientComplianceResult> results)
    {
        var greyClients = new List<ClientComplianceResult>();
        var recommendationClients = new List<ClientComplianceResult>();
        var compliantClients = new List<ClientComplianceResult>();
        var notEvaluatedClients = new List<ClientComplianceResult>();

        foreach (var original in results)
        {
            // do not bother with not applicable rules
            var filteredRuleResults = new List<ComplianceRuleResult>();
            // Only the listed rule results are filtered. SummaryCounts are copied unchanged and
            // still include the NotApplicable count.
            filteredRuleResults.AddRange(original.RuleResults.Where(setting => !(setting.Result == ComplianceResultLevel.NotApplicable)));

            // The with-expression copies the result, so the caller's results keep their
            // NotApplicable rules.
            var result = original with { RuleResults = filteredRuleResults };

            // The first matching branch wins, so each client lands in exactly one list. A
            // RuleSetId of "none" is treated like disabled validation. Configuration errors rank
            // with non-compliance, and recommendations count only when there are neither.
            if (result.ValidationDisabled || result.EffectiveRuleSetRef?.RuleSetId == "none")
                notEvaluatedClients.Add(result);
            else if (result.SummaryCounts.NonCompliant > 0 || result.SummaryCounts.ConfigurationError > 0)
                greyClients.Add(result);
            else if (result.SummaryCounts.Recommendation > 0)
                recommendationClients.Add(result);
            else
                compliantClients.Add(result);
        }

        return new ClientComplianceReport
        {
            NonCompliantClients = greyClients,
            RecommendationClients = recommendationClients,
            CompliantClients = compliantClients,
            NotEvaluatedClients = notEvaluatedClients
        };
    }
}
