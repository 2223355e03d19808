/*
 * Records audit entries for exporting all clients. Every entry uses the client resource type, the
 * all-resources identifier and an empty name, and only the success entry carries a message, built
 * from a text key and the current actor's display name.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using System;

namespace GalviZa.Manager.UI.Duende.Services.Auditing
{
    public class RecordExportAuditEventsService : IRecordExportAuditEventsService
    {
        private readonly IRecordAuditEventsService audit;

        public RecordExportAuditEventsService(IRecordAuditEventsService audit)
        {
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
        }

        public void RecordSuccess() => audit.RecordSuccess("ActionExportAllClients", AuditableResourceType.Client, AuditResourceIdentifier.All, string.Empty, new CYDETRA.Audit.FormattedString("SuccessExportAllClients",
            audit.GetResourceActor().DisplayName));

        public void RecordFailure() => audit.RecordFailure("ActionExportAllClients", AuditableResourceType.Client, AuditResourceIdentifier.All, string.Empty);

        /// <summary>
        /// The action name is supplied by the caller, unlike in the other two methods.
        /// </summary>
        public void RecordUnauthorizedFailure(string action) => audit.RecordUnauthorizedFailure(action, AuditableResourceType.Client, AuditResourceIdentifier.All, string.Empty);
    }
}
