/*
 * Records audit events for WS-Federation relying party operations. Update successes map the old
 * and new relying parties through a mapper before the description service diffs them, and the diff
 * text becomes the audit message. The public constructor supplies the default mapper, while the
 * internal one accepts any mapper.
 */
using System;
using GalviZa.Manager.Auditing;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Mappers;
using CYDETRA.Audit;

namespace GalviZa.Manager.UI.Services.Auditing;

public class AuditWsFedRelyingParty : IAuditWsFedRelyingParty
{
    private readonly IRecordAuditEventsService auditEventsService;

    private readonly IAuditDescriptionService auditDescription;

    private readonly IWsFedRelyingPartyMapper mapper;

    /// <summary>
    /// Resolved by dependency injection; callers in the same assembly can pass their own mapper
    /// through the internal overload.
    /// </summary>
    public AuditWsFedRelyingParty(IRecordAuditEventsService auditEventsService, IAuditDescriptionService auditDescription)
    : this(auditEventsService, auditDescription, new WsFedRelyingPartyMapper())
    {}

    internal AuditWsFedRelyingParty(IRecordAuditEventsService auditEventsService, IAuditDescriptionService auditDescription, IWsFedRelyingPartyMapper mapper)
    {
        this.auditEventsService = auditEventsService ?? throw new ArgumentNullException(nameof(auditEventsService));
        this.auditDescription = auditDescription ?? throw new ArgumentNullException(nameof(auditDescription));
        this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public void RecordGetRelyingPartySuccess(GetRelyingPartyResult result)
    {
        // The identifier is passed both as the resource id and as the message argument.
        auditEventsService.RecordSuccess("ActionGetWsFedRelyingParty", AuditableResourceType.RelyingParty, result.Identifier, result.Name,
            new FormattedString("SuccessGetWsFedRelyingParty", auditEventsService.GetResourceActor().DisplayName, result.Identifier));
    }

    public void RecordUpdateRelyingPartySuccess(UpdateRelyingPartyResult result)
    {
        // The diff string is turned into a FormattedString by an explicit cast; unlike the SAML
        // audit there is no "NoChanges" substitution, so an unchanged or failed diff gives an
        // empty message.
        auditEventsService.RecordSuccess("ActionUpdateRelyingParty", AuditableResourceType.RelyingParty, result.ClientId, result.ClientName,
            (CYDETRA.Audit.FormattedString)auditDescription.BuildUpdateDifferencesDescription(mapper.Map(result.OldRelyingParty), mapper.Map(result.NewRelyingParty)));
    }

    public void RecordFailure(string clientId, string action)
    {
        // The caller supplies the action key, so one method serves every failed relying party
        // operation.
        auditEventsService.RecordFailure(action, AuditableResourceType.RelyingParty, clientId, string.Empty);
    }

    public void RecordUnauthorisedFailure(string clientId, string action)
    {
        // Unauthorised failures are recorded with the Client resource type, while the other
        // methods here use RelyingParty.
        auditEventsService.RecordUnauthorizedFailure(action, AuditableResourceType.Client, clientId, string.Empty);
    }
}
