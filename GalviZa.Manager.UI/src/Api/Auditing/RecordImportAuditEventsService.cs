/*
 * Writes audit records for configuration imports. Validation success and failures are recorded
 * against the Import resource type with empty identifier and name, while a completed import
 * produces one record per created or updated item. RecordCompleteImportSuccess walks the report's
 * clients, identity resources, protected resources and claim types in that order, reading the
 * actor once for all of them. It hands each entry to a helper that records either a creation or an
 * update. Update records carry a differences text built by the description service from DTO forms
 * of the existing and imported resources; for SAML and WS-Fed clients the two mappers also turn
 * the protocol settings into comparable forms.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using CYDETRA.Audit;
using System;
using GalviZa.Manager.Api.Mappers;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using GalviZa.Manager.Api.Models;
using ClaimType = GalviZa.Manager.BusinessLogic.Entities.Services.ClaimType;

namespace GalviZa.Manager.Api.Auditing
{
    public class RecordImportAuditEventsService : IRecordImportAuditEventsService
    {
        private readonly IRecordAuditEventsService audit;
        private readonly IAuditDescriptionService auditDescriptionService;
        private readonly IServiceProviderMapper serviceProviderMapper;
        private readonly IWsFedRelyingPartyMapper relyingPartyMapper;

        /// <summary>
        /// Chains to the internal constructor with new default mappers for service providers and
        /// relying parties.
        /// </summary>
        public RecordImportAuditEventsService(IRecordAuditEventsService audit, IAuditDescriptionService auditDescriptionService)
            : this(audit, auditDescriptionService, new ServiceProviderMapper(), new WsFedRelyingPartyMapper())
        { }

        /// <summary>
        /// All four dependencies are required; a null one throws ArgumentNullException here rather
        /// than during recording.
        /// </summary>
        internal RecordImportAuditEventsService(
            IRecordAuditEventsService audit,
            IAuditDescriptionService auditDescriptionService,
            IServiceProviderMapper serviceProviderMapper,
            IWsFedRelyingPartyMapper relyingPartyMapper)
        {
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.auditDescriptionService = auditDescriptionService ?? throw new ArgumentNullException(nameof(auditDescriptionService));
            this.serviceProviderMapper = serviceProviderMapper ?? throw new ArgumentNullException(nameof(serviceProviderMapper));
            this.relyingPartyMapper = relyingPartyMapper ?? throw new ArgumentNullException(nameof(relyingPartyMapper));
        }

        /// <summary>
        /// The caller chooses the action; identifier and name are empty because the record concerns
        /// the import as a whole rather than one resource.
        /// </summary>
        public void RecordFailure(string action)
        {
            audit.RecordFailure(action, AuditableResourceType.Import, string.Empty, string.Empty);
        }

        public void RecordUnauthorizedFailure(string action)
        {
            audit.RecordUnauthorizedFailure(action, AuditableResourceType.Import, string.Empty, string.Empty);
        }

        /// <summary>
        /// The description names only the actor, as validation is not tied to any single resource.
        /// </summary>
        public void RecordImportValidationSuccess()
        {
            audit.RecordSuccess(
                                AuditActions.ActionValidateImport,
                                AuditableResourceType.Import,
                                string.Empty,
                                string.Empty,
                                new FormattedString(AuditDescriptions.SuccessValidatedImport, audit.GetResourceActor().DisplayName));
        }

        public void RecordCompleteImportSuccess(ImportAuditReport importReport)
        {
            // A null report throws before any record is written; the four collections inside it
            // are enumerated without checks, so they must be non-null too.
            if (importReport == null)
            {
                throw new ArgumentNullException(nameof(importReport));
            }

            // Read once, so every record of this import carries the same actor and the audit
            // service is asked for it only once, however many items were imported.
            ResourceActor resourceActor = audit.GetResourceActor();

            // Records are written grouped by resource kind in this fixed order; if a helper
            // throws, no item after it is recorded.
            foreach (ImportResourceReport<ClientWithExtensions> clientAudit in importReport.Clients)
            {
                AuditImportedClient(clientAudit, resourceActor);
            }

            foreach (ImportResourceReport<IdentityResource> identityResAudit in importReport.IdentityResources)
            {
                AuditImportedIdentityResource(identityResAudit, resourceActor);
            }

            foreach (ImportResourceReport<ApiResource> protectedResAudit in importReport.ProtectedResources)
            {
                AuditImportedProtectedResource(protectedResAudit, resourceActor);
            }

            foreach (ImportResourceReport<ClaimType> claimTypeAudit in importReport.ClaimTypes)
            {
                AuditImportedClaimType(claimTypeAudit, resourceActor);
            }
        }

        /// <summary>
        /// An entry whose action is neither Creation nor Update produces no record, and the same
        /// holds for the three helpers below.
        /// </summary>
        private void AuditImportedClient(ImportResourceReport<ClientWithExtensions> clientAudit, ResourceActor resourceActor)
        {
            // A created client is described only by its imported name; the return ends the method
            // once the creation is recorded.
            if (clientAudit.Action == ImportAction.Creation)
            {
                audit.RecordSuccess(
                                    AuditActions.ActionImportCreate,
                                    AuditableResourceType.Client,
                                    clientAudit.Identifier,
                                    clientAudit.ImportedResource.Client.ClientName,
                                    new FormattedString(
                                        AuditDescriptions.ImportCreatedClient,
                                        resourceActor.DisplayName,
                                        clientAudit.ImportedResource.Client.ClientName
                                    )
                                );
                return;
            }

            if (clientAudit.Action == ImportAction.Update)
            {
                // The generic client settings of both versions are compared first; an update entry
                // must carry a non-null ExistingResource.
                string differencesDescription = auditDescriptionService.BuildUpdateDifferencesDescription(clientAudit.ExistingResource.Client.ToDto(), clientAudit.ImportedResource.Client.ToDto());

                // The imported version's client type decides which protocol settings are compared
                // as well; any other client type gets only the generic comparison.
                if (clientAudit.ImportedResource.Client.ClientType == GenericClientType.SamlServiceProvider)
                {
                    string samlDifferencesDescription = auditDescriptionService.BuildUpdateDifferencesDescription(
                        serviceProviderMapper.Map(clientAudit.ExistingResource.ServiceProvider),
                        serviceProviderMapper.Map(clientAudit.ImportedResource.ServiceProvider));
                    if (samlDifferencesDescription != string.Empty)
                    {
                        // Non-empty parts are joined with a comma and space: a client diff "A"
                        // with a SAML diff "B" gives "A, B", while "" with "B" gives just "B",
                        // with no leading separator.
                        differencesDescription = differencesDescription != string.Empty ?
                            differencesDescription + ", " + samlDifferencesDescription :
                            samlDifferencesDescription;
                    }
                }
                else if (clientAudit.ImportedResource.Client.ClientType == GenericClientType.WsFedRelyingParty)
                {
                    string wsDifferencesDescription = auditDescriptionService.BuildUpdateDifferencesDescription(
                        relyingPartyMapper.Map(clientAudit.ExistingResource.RelyingParty),
                        relyingPartyMapper.Map(clientAudit.ImportedResource.RelyingParty));
                    
                    // Uses the same joining rule as the SAML branch, so an empty WS-Fed diff
                    // leaves the generic text unchanged.
                    if (wsDifferencesDescription != string.Empty)
                    {
                        differencesDescription = differencesDescription != string.Empty ?
                            differencesDescription + ", " + wsDifferencesDescription :
                            wsDifferencesDescription;
                    }
                }

                // If neither comparison produced text, NoChanges is used, so the client update
                // description is never blank.
                if (differencesDescription == string.Empty)
                {
                    differencesDescription = AuditDescriptions.NoChanges;
                }

                // The identifier comes from the report entry and the name from the imported
                // version, so a renamed client is logged under its new name.
                audit.RecordSuccess(
                                    AuditActions.ActionImportUpdate,
                                    AuditableResourceType.Client,
                                    clientAudit.Identifier,
                                    clientAudit.ImportedResource.Client.ClientName,
                                    new FormattedString(
                                        AuditDescriptions.ImportUpdatedClient,
                                        resourceActor.DisplayName,
                                        clientAudit.ImportedResource.Client.ClientName,
                                        differencesDescription
                                    )
                                );
            }
        }

        /// <summary>
        /// Identity resources are named by DisplayName in both the created and the updated records.
        /// </summary>
        private void AuditImportedIdentityResource(ImportResourceReport<IdentityResource> identityResAudit, ResourceActor resourceActor)
        {
            if (identityResAudit.Action == ImportAction.Creation)
            {
                audit.RecordSuccess(
                                    AuditActions.ActionImportCreate,
                                    AuditableResourceType.IdentityResource,
                                    identityResAudit.Identifier,
                                    identityResAudit.ImportedResource.DisplayName,
                                    new FormattedString(
                                        AuditDescriptions.ImportCreatedIdentityResource,
                                        resourceActor.DisplayName,
                                        identityResAudit.ImportedResource.DisplayName
                                    )
                                );
                return;
            }

            if (identityResAudit.Action == ImportAction.Update)
            {
                // Unlike the client path, the differences text is passed on as returned, with no
                // NoChanges substitution when it is empty.
                string updateDifferencesDescription = auditDescriptionService.BuildUpdateDifferencesDescription(
                    identityResAudit.ExistingResource.ToDto(), identityResAudit.ImportedResource.ToDto());

                audit.RecordSuccess(
                                    AuditActions.ActionImportUpdate,
                                    AuditableResourceType.IdentityResource,
                                    identityResAudit.Identifier,
                                    identityResAudit.ImportedResource.DisplayName,
                                    new FormattedString(
                                        AuditDescriptions.ImportUpdatedIdentityResource,
                                        resourceActor.DisplayName,
                                        identityResAudit.ImportedResource.DisplayName,
                                        updateDifferencesDescription
                                    )
                                );
            }
        }

        /// <summary>
        /// Follows the same create-or-update pattern as identity resources, also keyed by
        /// DisplayName.
        /// </summary>
        private void AuditImportedProtectedResource(ImportResourceReport<ApiResource> protectedResAudit, ResourceActor resourceActor)
        {
            if (protectedResAudit.Action == ImportAction.Creation)
            {
                audit.RecordSuccess(
                                    AuditActions.ActionImportCreate,
                                    AuditableResourceType.ProtectedResource,
                                    protectedResAudit.Identifier,
                                    protectedResAudit.ImportedResource.DisplayName,
                                    new FormattedString(
                                        AuditDescriptions.ImportCreatedProtectedResource,
                                        resourceActor.DisplayName,
                                        protectedResAudit.ImportedResource.DisplayName
                                    )
                                );
                return;
            }

            if (protectedResAudit.Action == ImportAction.Update)
            {
                // Both versions are converted with the same null argument, so the comparison sees
                // them in the same form.
                string updateDifferencesDescription = auditDescriptionService.BuildUpdateDifferencesDescription(
                    protectedResAudit.ExistingResource.ToDto(null), protectedResAudit.ImportedResource.ToDto(null));

                audit.RecordSuccess(
                                    AuditActions.ActionImportUpdate,
                                    AuditableResourceType.ProtectedResource,
                                    protectedResAudit.Identifier,
                                    protectedResAudit.ImportedResource.DisplayName,
                                    new FormattedString(
                                        AuditDescriptions.ImportUpdatedProtectedResource,
                                        resourceActor.DisplayName,
                                        protectedResAudit.ImportedResource.DisplayName,
                                        updateDifferencesDescription
                                    )
                                );
            }
        }

        /// <summary>
        /// Claim types use Name rather than DisplayName, both as the record name and in the
        /// description.
        /// </summary>
        private void AuditImportedClaimType(ImportResourceReport<BusinessLogic.Entities.Services.ClaimType> claimTypeAudit, ResourceActor resourceActor)
        {
            if (claimTypeAudit.Action == ImportAction.Creation)
            {
                audit.RecordSuccess(
                                    AuditActions.ActionImportCreate,
                                    AuditableResourceType.ClaimType,
                                    claimTypeAudit.Identifier,
                                    claimTypeAudit.ImportedResource.Name,
                                    new FormattedString(
                                        AuditDescriptions.ImportCreatedClaimType,
                                        resourceActor.DisplayName,
                                        claimTypeAudit.ImportedResource.Name
                                    )
                                );
                return;
            }

            if (claimTypeAudit.Action == ImportAction.Update)
            {
                // Both versions are converted through DtoMappers.ToDto, and an empty result is
                // passed on without substitution, as for the other non-client resources.
                string updateDifferencesDescription = auditDescriptionService.BuildUpdateDifferencesDescription(
                    DtoMappers.ToDto(claimTypeAudit.ExistingResource), DtoMappers.ToDto(claimTypeAudit.ImportedResource));

                audit.RecordSuccess(
                                    AuditActions.ActionImportUpdate,
                                    AuditableResourceType.ClaimType,
                                    claimTypeAudit.Identifier,
                                    claimTypeAudit.ImportedResource.Name,
                                    new FormattedString(
                                        AuditDescriptions.ImportUpdatedClaimType,
                                        resourceActor.DisplayName,
                                        claimTypeAudit.ImportedResource.Name,
                                        updateDifferencesDescription
                                    )
                                );
            }
        }
    }
}
