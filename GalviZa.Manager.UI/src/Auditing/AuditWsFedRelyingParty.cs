/*
 * Records audit events for WS-Federation relying parties: successful reads, updates with a
 * before/after diff, and failures or unauthorised attempts under a caller-supplied action key. For
 * an update, the old and new relying parties are mapped to WsFedRelyingPartyDto, and the
 * description service's diff of the two becomes the record's message. The public constructor
 * creates a default WsFedRelyingPartyMapper; the internal one accepts any mapper.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.UI.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.Models;
using CYDETRA.Audit;
using System;

namespace GalviZa.Manager.Auditing
{
    public class AuditWsFedRelyingParty : IAuditWsFedRelyingParty
    {
        private readonly IRecordAuditEventsService auditEventsService;
        private readonly IAuditDescriptionService auditDescription;
        private readonly IWsFedRelyingPartyMapper mapper;

        /// <summary>
        /// Chains to the internal constructor, so its null checks apply to all three dependencies.
        /// </summary>
        public AuditWsFedRelyingParty(IRecordAuditEventsService auditEventsService, 
                                      IAuditDescriptionService auditDescription)
            : this(auditEventsService, auditDescription, new WsFedRelyingPartyMapper())
        {
        }

        // For mocking in tests
        internal AuditWsFedRelyingParty(IRecordAuditEventsService auditEventsService, 
                                        IAuditDescriptionService auditDescription, 
                                        IWsFedRelyingPartyMapper mapper)
        {
            this.auditEventsService = auditEventsService ?? throw new ArgumentNullException(nameof(auditEventsService));
            this.auditDescription = auditDescription ?? throw new ArgumentNullException(nameof(auditDescription));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        /// <summary>
        /// The message's second argument is the identifier, not the name.
        /// </summary>
        public void RecordGetRelyingPartySuccess(GetRelyingPartyResult result)
        {
            auditEventsService.RecordSuccess("ActionGetWsFedRelyingParty", 
                                            AuditableResourceType.RelyingParty, 
                                            result.Identifier, 
                                            result.Name,
                                            new FormattedString("SuccessGetWsFedRelyingParty",
                                            auditEventsService.GetResourceActor().DisplayName,
                                            result.Identifier));
        }

        /// <summary>
        /// The diff string is cast to a FormattedString as is. Unlike the SAML update, no actor
        /// name or "NoChanges" fallback is added here, so an unchanged party yields an empty
        /// message.
        /// </summary>
        public void RecordUpdateRelyingPartySuccess(UpdateRelyingPartyResult result)
        {
            auditEventsService.RecordSuccess("ActionUpdateRelyingParty",
                                             AuditableResourceType.RelyingParty,
                                             result.ClientId,
                                             result.ClientName,
                                             (FormattedString)auditDescription.BuildUpdateDifferencesDescription<WsFedRelyingPartyDto>(mapper.Map(result.OldRelyingParty), mapper.Map(result.NewRelyingParty)));
        }

        public void RecordFailure(string clientId, string action)
        {
            auditEventsService.RecordFailure(action, AuditableResourceType.RelyingParty, clientId, string.Empty);
        }

        public void RecordUnauthorisedFailure(string clientId, string action)
        {
            // Unauthorised attempts are filed under the Client resource type with an empty name.
            auditEventsService.RecordUnauthorizedFailure(action, AuditableResourceType.Client, clientId, string.Empty);
        }
    }
}
