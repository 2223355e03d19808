/*
 * Turns compliance rule set changes and blocked client saves into audit events through the
 * injected audit recording service. Each public method builds a readable message, wraps it in a
 * FormattedString with an empty argument array, and records it. Rule set changes are recorded as
 * successes against the ComplianceRuleSet resource type, and blocked saves as failures against the
 * Client resource type. Every rule set reference is rendered through FormatRef, so old and new
 * values read the same way in each message.
 */
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using CYDETRA.Audit;

namespace GalviZa.Manager.BusinessLogic.Auditing
{
    public class ComplianceRuleSetAuditWriter : IComplianceRuleSetAuditWriter
    {
        private readonly IRecordAuditEventsService _auditService;

        public ComplianceRuleSetAuditWriter(IRecordAuditEventsService auditService)
        {
            _auditService = auditService;
        }

        public void RecordServerDefaultChanged(RuleSetRef oldValue, RuleSetRef newValue)
        {
            var oldRef = FormatRef(oldValue);
            var newRef = FormatRef(newValue);

            var message = $"Server default compliance rule set changed from '{oldRef}' to '{newRef}'.";

            // The server default has no per-client identity, so a fixed identifier and display
            // name stand in for the audited resource.
            _auditService.RecordSuccess(
                "ActionUpdateComplianceServerDefault",
                AuditableResourceType.ComplianceRuleSet,
                "server-default",
                "Server Default Compliance Rule Set",
                new FormattedString(message, new object[] { }));
        }

        public void RecordClientRuleSetChanged(
            string resourceIdentifier,
            string resourceName,
            RuleSetRef oldValue,
            RuleSetRef newValue)
        {
            var oldRef = FormatRef(oldValue);
            var newRef = FormatRef(newValue);

            var message = $"Per-client compliance rule set for '{resourceName}' changed from '{oldRef}' to '{newRef}'.";

            _auditService.RecordSuccess(
                "ActionUpdateComplianceClientRuleSet",
                AuditableResourceType.ComplianceRuleSet,
                resourceIdentifier,
                resourceName,
                new FormattedString(message, new object[] { }));
        }

        public void RecordSaveBlocked(
            string resourceIdentifier,
            string resourceName,
            IReadOnlyList<ComplianceRuleResult> findings)
        {
            // Only NonCompliant and ConfigurationError findings are counted, so Recommendation,
            // Compliant and NotApplicable results do not appear in the message; a null findings
            // list makes the LINQ Count call throw.
            var nonCompliantCount = findings.Count(f => f.Result == ComplianceResultLevel.NonCompliant);
            var configErrorCount = findings.Count(f => f.Result == ComplianceResultLevel.ConfigurationError);

            // The plural suffix is dropped only for exactly one, so counts of 1 and 0 give "1
            // non-compliant setting, 0 configuration errors".
            var message = $"Save blocked for client '{resourceName}': {nonCompliantCount} non-compliant setting{(nonCompliantCount == 1 ? "" : "s")}, {configErrorCount} configuration error{(configErrorCount == 1 ? "" : "s")}.";

            _auditService.RecordFailure(
                "ActionBlockClientSaveNonCompliant",
                AuditableResourceType.Client,
                resourceIdentifier,
                resourceName,
                new FormattedString(message, new object[] { }));
        }

        private static string FormatRef(RuleSetRef ruleSetRef)
        {
            // A null reference is shown as "Server Default", so clearing a client selection reads
            // as a change to the server default.
            if (ruleSetRef == null)
            {
                return "Server Default";
            }

            return $"{ruleSetRef.RuleSetId}@{ruleSetRef.Version}";
        }
    }
}
