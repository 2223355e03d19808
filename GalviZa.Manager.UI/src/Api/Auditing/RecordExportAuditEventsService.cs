/*
 * Records audit events for exporting all clients by forwarding them to the injected
 * IRecordAuditEventsService. Each call passes a Client resource type, the All identifier and an
 * empty string.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using CYDETRA.Audit;
using System;

namespace GalviZa.Manager.Api.Auditing
{
    public class RecordExportAuditEventsService : IRecordExportAuditEventsService
    {
        private readonly IRecordAuditEventsService audit;

        public RecordExportAuditEventsService(IRecordAuditEventsService audit)
        {
            // Construction fails fast on a null dependency, so the three recorders can use it
            // without checks.
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
        }

        public void RecordSuccess()
        {
            // Only the success event carries a description, formatted with the display name of the
            // actor returned by GetResourceActor at record time.
            audit.RecordSuccess(AuditActions.ActionExportAllClients,
                                AuditableResourceType.Client,
                                AuditResourceIdentifier.All,
                                string.Empty,
                                new FormattedString(AuditDescriptions.SuccessExportAllClients, audit.GetResourceActor().DisplayName));
        }

        public void RecordFailure()
        {
            audit.RecordFailure(AuditActions.ActionExportAllClients,
                                AuditableResourceType.Client,
                                AuditResourceIdentifier.All,
                                string.Empty);
        }

        /// <summary>
        /// Unlike the other two recorders, the action name comes from the caller rather than the
        /// fixed export action.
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
