/*
 * Records audit events for exporting all clients: success with a message naming the actor, failure
 * with no message, and an unauthorised attempt under a caller-supplied action. Each record uses
 * the Client resource type, AuditResourceIdentifier.All and an empty resource name, because the
 * export covers every client rather than one.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.UI.Duende.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using CYDETRA.Audit;
using System;

namespace GalviZa.Manager.Auditing
{
    public class RecordExportAuditEventsService : IRecordExportAuditEventsService
    {
        private readonly IRecordAuditEventsService audit;

        public RecordExportAuditEventsService(IRecordAuditEventsService audit)
        {
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
        }

        public void RecordSuccess()
        {
            audit.RecordSuccess("ActionExportAllClients",
                               AuditableResourceType.Client,
                               AuditResourceIdentifier.All,
                               string.Empty,
                               new FormattedString("SuccessExportAllClients",
                               audit.GetResourceActor().DisplayName));
        }

        public void RecordFailure()
        {
            audit.RecordFailure("ActionExportAllClients",
                               AuditableResourceType.Client,
                               AuditResourceIdentifier.All,
                               string.Empty);
        }

        /// <summary>
        /// The action key comes from the caller here; success and failure are fixed to the
        /// export-all action.
        /// </summary>
        public void RecordUnauthorizedFailure(string action)
        {
            audit.RecordUnauthorizedFailure(action,
                                            AuditableResourceType.Client,
                                            AuditResourceIdentifier.All,
                                            string.Empty);
        }
    }
}
