/*
 * Contract for asynchronously combining a client's rule set selection with the server default into
 * one selection state.
 */
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services
{
    public interface IEffectiveRuleSetResolver
    {
        Task<RuleSetSelectionState> ResolveAsync(RuleSetRef clientSelection, RuleSetRef serverDefaultSelection);
    }
}
