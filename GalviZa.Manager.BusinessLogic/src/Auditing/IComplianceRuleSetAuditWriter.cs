/*
 * Contract for recording compliance audit events: changes to the server default rule set, changes
 * to a client's rule set, and client saves blocked by compliance findings.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Auditing
{
    public interface IComplianceRuleSetAuditWriter
    {
        void RecordServerDefaultChanged(RuleSetRef oldValue, RuleSetRef newValue);
        void RecordClientRuleSetChanged(
            string resourceIdentifier,
            string resourceName,
            RuleSetRef oldValue,
            RuleSetRef newValue);
        void RecordSaveBlocked(
            string resourceIdentifier,
            string resourceName,
            IReadOnlyList<ComplianceRuleResult> findings);
    }
}
