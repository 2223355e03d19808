/*
 * Writes audit records for WS-Federation relying parties: a successful read, a successful update
 * with a text of what changed, and generic or unauthorised failures whose action the caller
 * chooses. The update text comes from comparing the old and new relying parties after both pass
 * through the same mapper. The public constructor supplies a new WsFedRelyingPartyMapper as that
 * mapper.
 */
using System;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.Api.Mappers;
using GalviZa.Manager.Api.Models;

namespace GalviZa.Manager.Api.Auditing
{
    public class AuditWsFedRelyingParty : IAuditWsFedRelyingParty
    {
        private readonly IRecordAuditEventsService auditEventsService;
        private readonly IAuditDescriptionService auditDescription;
        private readonly IWsFedRelyingPartyMapper mapper;

        /// <summary>
        /// Chains to the internal constructor with a default mapper; code in the same assembly can
        /// pass its own mapper instead.
        /// </summary>
        public AuditWsFedRelyingParty(IRecordAuditEventsService auditEventsService, IAuditDescriptionService auditDescription)
            : this(auditEventsService, auditDescription, new WsFedRelyingPartyMapper())
        { }

        internal AuditWsFedRelyingParty(
            IRecordAuditEventsService auditEventsService,
            IAuditDescriptionService auditDescription,
            IWsFedRelyingPartyMapper mapper)
        {
            this.auditEventsService = auditEventsService ??
                throw new ArgumentNullException(nameof(auditEventsService));
            this.auditDescription = auditDescription ?? throw new ArgumentNullException(nameof(auditDescription));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public void RecordGetRelyingPartySuccess(GetRelyingPartyResult result)
        {
            auditEventsService.RecordSuccess(
                AuditActions.ActionGetWsFedRelyingParty,
                AuditableResourceType.RelyingParty,
                result.Identifier,
                result.Name,
                new CYDETRA.Audit.FormattedString(AuditDescriptions.SuccessGetWsFedRelyingParty,
                    auditEventsService.GetResourceActor().DisplayName,
                    result.Identifier
                )
            );
        }

        /// <summary>
        /// The mapped old and new parties go to the description service, and the returned string
        /// becomes the description through an explicit conversion to FormattedString; no actor name
        /// is added, unlike the read record.
        /// </summary>
        public void RecordUpdateRelyingPartySuccess(UpdateRelyingPartyResult result)
        {
            auditEventsService.RecordSuccess(
                AuditActions.ActionUpdateRelyingParty,
                AuditableResourceType.RelyingParty,
                result.ClientId,
                result.ClientName,
                (CYDETRA.Audit.FormattedString)auditDescription.BuildUpdateDifferencesDescription(
                    mapper.Map(result.OldRelyingParty), 
                    mapper.Map(result.NewRelyingParty)
                )
            );
        }

        /// <summary>
        /// The caller supplies the action constant, so this one method covers every failed
        /// relying-party operation; the name is left empty.
        /// </summary>
        public void RecordFailure(string clientId, string action)
        {
            auditEventsService.RecordFailure(
                action,
                AuditableResourceType.RelyingParty,
                clientId,
                string.Empty
            );
        }

        /// <summary>
        /// Recorded against the Client resource type, while the other methods here use
        /// RelyingParty; the name is left empty.
        /// </summary>
        public void RecordUnauthorisedFailure(string clientId, string action)
        {
            auditEventsService.RecordUnauthorizedFailure(
                action,
                AuditableResourceType.Client,
                clientId,
                string.Empty
            );
        }
    }
}
