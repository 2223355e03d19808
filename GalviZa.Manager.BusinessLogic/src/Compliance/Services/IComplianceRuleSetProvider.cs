/*
 * Contract for one rule set: describing it, returning startup validation messages, and evaluating
 * a client snapshot into rule results.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services
{
    public interface IComplianceRuleSetProvider<TClient>
    {
        ComplianceRuleSet GetRuleSet();

        IReadOnlyList<string> StartupRuleValidation();

        List<ComplianceRuleResult> EvaluateRules(ComplianceClientSnapshot<TClient> clientSnapshot);
    }
}
