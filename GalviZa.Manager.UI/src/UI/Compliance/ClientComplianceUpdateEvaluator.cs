/*
 * Decides which rule set a client update selects, then evaluates the client and turns an
 * unexpected evaluation failure into a single configuration-error result instead of an exception.
 * TryGetClientSelection settles the selection from request fields or the stored value. Evaluate
 * combines that selection with the server default before calling the evaluation service.
 */
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Compliance.Services;

namespace GalviZa.Manager.UI.Compliance
{
    public static class ClientComplianceUpdateEvaluator
    {
        private const string EvaluationFailureReason = "Compliance evaluation failed unexpectedly.";

        public static bool TryGetClientSelection(
            bool includeComplianceRuleSet,
            string? complianceRuleSetId,
            string? complianceRuleSetVersion,
            RuleSetRef? persistedSelection,
            out RuleSetRef? clientSelection)
        {
            if (!includeComplianceRuleSet)
            {
                clientSelection = persistedSelection;
                return true;
            }

            var hasId = !string.IsNullOrWhiteSpace(complianceRuleSetId);
            var hasVersion = !string.IsNullOrWhiteSpace(complianceRuleSetVersion);
            // Id and version must be given together: for example id "base" with a blank version
            // makes the XOR true, so the method returns false with a null selection.
            if (hasId ^ hasVersion)
            {
                clientSelection = null;
                return false;
            }

            // Both fields blank means the request clears the client's selection, giving null with
            // success.
            clientSelection = hasId && hasVersion
                ? new RuleSetRef(complianceRuleSetId!, complianceRuleSetVersion!)
                : null;
            return true;
        }

        public static async Task<ClientComplianceResult> Evaluate<TClient>(
            string clientId,
            ClientTypeGrouping clientTypeGrouping,
            TClient client,
            RuleSetRef? clientSelection,
            IClientComplianceEvaluationService<TClient> complianceEvaluationService,
            IEffectiveRuleSetResolver ruleSetResolver,
            IComplianceServerSettingsService complianceServerSettingsService)
        {
            var serverDefault = await complianceServerSettingsService.GetServerDefault();
            var selectionState = await ruleSetResolver.ResolveAsync(clientSelection, serverDefault);

            // Only the evaluation call is guarded; failures while reading the server default or
            // resolving the rule set propagate to the caller.
            try
            {
                return await complianceEvaluationService.Evaluate(
                    new ComplianceClientSnapshot<TClient>(clientId, clientTypeGrouping, client),
                    selectionState);
            }
            catch (Exception)
            {
                return new ClientComplianceResult
                {
                    ClientId = clientId,
                    EffectiveRuleSetRef = selectionState.EffectiveSelection,
                    RuleResults =
                    [
                        new ComplianceRuleResult
                        {
                            // The fallback reports one configuration error with an empty rule
                            // name, counts it once in the summary, and keeps the resolved
                            // effective rule set.
                            RuleName = string.Empty,
                            Result = ComplianceResultLevel.ConfigurationError,
                            Reason = EvaluationFailureReason
                        }
                    ],
                    SummaryCounts = new ComplianceSummaryCounts { ConfigurationError = 1 }
                };
            }
        }
    }
}
