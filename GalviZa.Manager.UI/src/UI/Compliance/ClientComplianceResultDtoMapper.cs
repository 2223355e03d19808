/*
 * Converts business-layer compliance results into UI DTOs, copying each rule result with its level
 * turned into a string and carrying the summary counts across unchanged. Display names for the
 * effective rule set come from a resolver delegate supplied by the caller, either built from a
 * rule-set registry or passed in directly. The report overload applies the single-result mapping
 * to each of its four client groups.
 */
using GalviZa.Manager.UI.Models.Compliance;
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Compliance.Services;

namespace GalviZa.Manager.UI.Compliance
{
    public static class ClientComplianceResultDtoMapper
    {
        /// <summary>
        /// Maps a compliance result to a DTO, resolving rule-set display names lazily from the
        /// supplied registry.
        /// </summary>
        public static ClientComplianceResultDto MapToDto<TClient>(
            ClientComplianceResult result,
            IComplianceRuleSetRegistry<TClient> ruleSetRegistry,
            string? clientName = null)
        {
            // Wraps the registry lookup in a resolver delegate; when Find returns null, the
            // display name stays null rather than failing.
            return MapToDto(
                result,
                displayNameResolver: (id, version) => ruleSetRegistry.Find(id, version)?.DisplayName,
                clientName);
        }

        private static ClientComplianceResultDto MapToDto(
            ClientComplianceResult result,
            Func<string, string, string?>? displayNameResolver = null,
            string? clientName = null)
        {
            var listResults = new List<SettingComplianceResultDto>();
            foreach (var r in result.RuleResults)
            {
                listResults.Add(new SettingComplianceResultDto(
                    r.RuleName,
                    r.Result.ToString(),
                    r.Reason,
                    r.LearnMoreUrl));
            }

            // The resolver runs only when an effective rule set exists, so a result with no rule
            // set never triggers a lookup; a missing resolver or an unknown id and version pair
            // leaves DisplayName null.
            var effectiveRuleSetRef = result.EffectiveRuleSetRef is null
                ? null
                : new RuleSetRefDto(
                    result.EffectiveRuleSetRef.RuleSetId,
                    result.EffectiveRuleSetRef.Version,
                    displayNameResolver?.Invoke(result.EffectiveRuleSetRef.RuleSetId, result.EffectiveRuleSetRef.Version));

            return new ClientComplianceResultDto(
                result.ClientId,
                effectiveRuleSetRef,
                result.ValidationDisabled,
                listResults,
                new ComplianceSummaryCountsDto(
                    result.SummaryCounts.NonCompliant,
                    result.SummaryCounts.Recommendation,
                    result.SummaryCounts.Compliant,
                    result.SummaryCounts.NotApplicable,
                    result.SummaryCounts.ConfigurationError),
                clientName,
                result.Id);
        }

        public static ClientComplianceReportDto MapToDto(
            ClientComplianceReport report,
            Func<string, string, string?>? displayNameResolver = null)
        {
            // Each group keeps its own order, and each entry's client name is taken from the
            // result itself rather than supplied by the caller.
            return new ClientComplianceReportDto(
                report.NonCompliantClients.Select(r => MapToDto(r, displayNameResolver, r.ClientName)).ToList(),
                report.RecommendationClients.Select(r => MapToDto(r, displayNameResolver, r.ClientName)).ToList(),
                report.CompliantClients.Select(r => MapToDto(r, displayNameResolver, r.ClientName)).ToList(),
                report.NotEvaluatedClients.Select(r => MapToDto(r, displayNameResolver, r.ClientName)).ToList());
        }
    }
}
