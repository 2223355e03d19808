/*
 * Contract for asynchronously evaluating one client snapshot against a resolved rule set selection
 * state, giving a ClientComplianceResult.
 */
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services
{
    public interface IClientComplianceEvaluationService<TClient>
    {
        Task<ClientComplianceResult> Evaluate(
            ComplianceClientSnapshot<TClient> client,
            RuleSetSelectionState selectionState);
    }
}
