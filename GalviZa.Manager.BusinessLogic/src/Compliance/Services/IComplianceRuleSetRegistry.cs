/*
 * Contract for looking up rule sets and their providers by identifier and version, checking
 * whether a reference exists, and supplying the built-in default reference.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services
{
    public interface IComplianceRuleSetRegistry<TClient>
    {
        IReadOnlyList<ComplianceRuleSet> GetAll();

        ComplianceRuleSet Find(string ruleSetId, string version);

        IComplianceRuleSetProvider<TClient> FindProvider(string ruleSetId, string version);

        bool Exists(RuleSetRef ruleSetRef);

        RuleSetRef GetBuiltInDefault();
    }
}
