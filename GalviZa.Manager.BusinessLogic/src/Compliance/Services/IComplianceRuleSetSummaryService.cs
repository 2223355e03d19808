/*
 * Contract for asynchronously listing summaries of every compliance rule set.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services
{
    public interface IComplianceRuleSetSummaryService
    {
        Task<IReadOnlyList<ComplianceRuleSetSummary>> GetAllSummariesAsync();
    }
}
