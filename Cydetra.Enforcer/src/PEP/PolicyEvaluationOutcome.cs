using Cydetra.Enforcer.PolicyModels;
using System.Collections.Generic;
using System.Linq;

namespace Cydetra.Enforcer.PEP
{
    /// <summary>
    /// What the enforcement point decided, with the advice that no handler carried out
    /// </summary>
    public class PolicyEvaluationOutcome
    {
        public PolicyEvaluationOutcome(PolicyOutcome outcome, IEnumerable<PolicyEvaluationAction> unresolvedAdvice)
        {
            Outcome = outcome;
            UnresolvedAdvice = (unresolvedAdvice ?? Enumerable.Empty<PolicyEvaluationAction>()).ToList().AsReadOnly();
        }

        public PolicyOutcome Outcome { get; }

        public IEnumerable<PolicyEvaluationAction> UnresolvedAdvice { get; }
    }
}
