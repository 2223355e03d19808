/*
 * Writes audit records for configuration imports. Validation success, failure and unauthorised
 * attempts each produce one record against the Import resource type, with empty identifier and
 * name. A completed import produces one record per imported item: clients first, then identity
 * resources, protected resources and claim types. Each item is logged as a creation, or as an
 * update with a diff from the description service; items whose action is neither Created nor
 * Updated produce nothing. Client updates combine the generic client diff with a SAML service
 * provider or WS-Fed relying party diff, chosen by the imported client's type.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.UI.Duende.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.Models;
using CYDETRA.Audit;
using System;
using BusinessLogicResources = GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.Auditing
{
    public class RecordImportAuditEventsService : IRecordImportAuditEventsService
    {
        private readonly IRecordAuditEventsService audit;
        private readonly IAuditDescriptionService auditDescriptionService;
        private readonly IServiceProviderMapper serviceProviderMapper;
        private readonly IWsFedRelyingPartyMapper relyingPartyMapper;

        /// <summary>
        /// Default mappers are built here; the internal constructor accepts substitutes and rejects
        /// any null dependency.
        /// </summary>
        public RecordImportAuditEventsService(IRecordAuditEventsService audit, IAuditDescriptionService auditDescriptionService)
            : this(audit, auditDescriptionService, new ServiceProviderMapper(), new WsFedRelyingPartyMapper())
        {
        }

        // For mocking in tests
        internal RecordImportAuditEventsService(IRecordAuditEventsService audit, IAuditDescriptionService auditDescriptionService, IServiceProviderMapper serviceProviderMapper, IWsFedRelyingPartyMapper relyingPartyMapper)
        {
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.auditDescriptionService = auditDescriptionService ?? throw new ArgumentNullException(nameof(auditDescriptionService));
            this.serviceProviderMapper = serviceProviderMapper ?? throw new ArgumentNullException(nameof(serviceProviderMapper));
            this.relyingPartyMapper = relyingPartyMapper ?? throw new ArgumentNullException(nameof(relyingPartyMapper));
        }

        public void RecordFailure(string action)
        {
            audit.RecordFailure(action, AuditableResourceType.Import, string.Empty, string.Empty);
        }

        public void RecordUnauthorizedFailure(string action)
        {
            audit.RecordUnauthorizedFailure(action, AuditableResourceType.Import, string.Empty, string.Empty);
        }

        public void RecordImportValidationSuccess()
        {
            audit.RecordSuccess("ActionValidateImport",
                                AuditableResourceType.Import,
                                string.Empty,
                                string.Empty,
                                new FormattedString("SuccessValidatedImport",
                                audit.GetResourceActor().DisplayName));
        }

        /// <summary>
        /// A null report is rejected before any record is written, so nothing is partially audited.
        /// </summary>
        public void RecordCompleteImportSuccess(ImportAuditReport importReport)
        {
            if(importReport == null)
            {
                throw new ArgumentNullException(nameof(importReport));
            }

            // The actor is fetched once and reused, so every record from this report carries the
            // same display name.
            var resourceActor = audit.GetResourceActor();

            // The four loops run in a fixed order, so the audit trail lists clients, then identity
            // resources, then protected resources, then claim types.
            foreach (var clientAudit in importReport.Clients)
            {
                AuditImportedClient(clientAudit, resourceActor);
            }

            foreach (var identityResAudit in importReport.IdentityResources)
            {
                AuditImportedIdentityResource(identityResAudit, resourceActor);
            }

            foreach (var protectedResAudit in importReport.ProtectedResources)
            {
                AuditImportedProtectedResource(protectedResAudit, resourceActor);
            }

            foreach (var claimTypeAudit in importReport.ClaimTypes)
            {
                AuditImportedClaimType(claimTypeAudit, resourceActor);
            }
        }

        /// <summary>
        /// Create records name the imported client; update records add a diff from the existing
        /// client to the imported one.
        /// </summary>
        private void AuditImportedClient(ImportResourceReport<ClientWithExtensions> clientAudit, ResourceActor resourceActor)
        {
            if (clientAudit.Action == ImportAction.Created)
            {
                audit.RecordSuccess("ActionImportCreate", 
                                    AuditableResourceType.Client,
                                    clientAudit.Identifier,
                                    clientAudit.ImportedResource.Client.ClientName,
                                    new FormattedString("ImportCreatedClient",
                                    resourceActor.DisplayName,
                                    clientAudit.ImportedResource.Client.ClientName));
            }
            else if(clientAudit.Action == ImportAction.Updated)
            {
                // Both clients are converted with ToDto, so the comparison runs over DTO
                // properties.
                var oldNewDiff = auditDescriptionService.BuildUpdateDifferencesDescription(clientAudit.ExistingResource.Client.ToDto(), clientAudit.ImportedResource.Client.ToDto());
                // The imported client's type, not the existing client's, decides which
                // protocol-specific diff is appended.
                if (clientAudit.ImportedResource.Client.ClientType == BusinessLogicResources.GenericClientType.Saml)
                {
                    // SAML clients also diff their service provider settings, with both sides
                    // mapped by the service provider mapper first.
                    var diff = auditDescriptionService.BuildUpdateDifferencesDescription(serviceProviderMapper.Map(clientAudit.ExistingResource.ServiceProvider), serviceProviderMapper.Map(clientAudit.ImportedResource.ServiceProvider));
                    if (diff != string.Empty)
                    {
                        // The two parts are joined with ", " only when both are non-empty. For
                        // example, "Name: A => B" and "Audience: X => Y" give "Name: A => B,
                        // Audience: X => Y"; if the generic diff is empty, the protocol diff
                        // stands alone.
                        oldNewDiff = oldNewDiff != string.Empty ? oldNewDiff + ", " + diff : diff;
                    }
                }
                else if(clientAudit.ImportedResource.Client.ClientType == BusinessLogicResources.GenericClientType.WsFed)
                {
                    // The mapped parties are passed existing first, so each entry reads existing
                    // => imported.
                    var wsfed = relyingPartyMapper.Map(clientAudit.ImportedResource.RelyingParty);
                    var existing = relyingPartyMapper.Map(clientAudit.ExistingResource.RelyingParty);
                    var diff = auditDescriptionService.BuildUpdateDifferencesDescription(existing, wsfed);
                    if (diff != string.Empty)
                    {
                        oldNewDiff = oldNewDiff != string.Empty ? oldNewDiff + ", " + diff : diff;
                    }
                }

                // An empty diff here means no part found a difference, or a diff failed and was
                // logged; "NoChanges" keeps the message from being blank.
                if (oldNewDiff == string.Empty)
                {
                    oldNewDiff = "NoChanges";
                }

                audit.RecordSuccess("ActionImportUpdate",
                                    AuditableResourceType.Client,
                                    clientAudit.Identifier,
                                    clientAudit.ImportedResource.Client.ClientName,
                                    new FormattedString("ImportUpdatedClient",
                                    resourceActor.DisplayName,
                                    clientAudit.ImportedResource.Client.ClientName,
                                    oldNewDiff));
            }
        }

        /// <summary>
        /// Follows the client case but has no protocol-specific diff and no "NoChanges" fallback,
        /// so an unchanged resource logs an empty diff.
        /// </summary>
        private void AuditImportedIdentityResource(ImportResourceReport<BusinessLogicResources.IdentityResource> identityResAudit, ResourceActor resourceActor)
        {
            if (identityResAudit.Action == ImportAction.Created)
            {
                audit.RecordSuccess("ActionImportCreate",
                                    AuditableResourceType.IdentityResource,
                                    identityResAudit.Identifier,
                                    identityResAudit.ImportedResource.DisplayName,
                                    new FormattedString("ImportCreatedIdentityResource",
                                    resourceActor.DisplayName,
                                    identityResAudit.ImportedResource.DisplayName));
            }
            else if (identityResAudit.Action == ImportAction.Updated)
            {
                // The diff runs existing to imported over the DTO forms of both resources.
                var oldNewDiff = auditDescriptionService.BuildUpdateDifferencesDescription(identityResAudit.ExistingResource.ToDto(), identityResAudit.ImportedResource.ToDto());
                audit.RecordSuccess("ActionImportUpdate",
                                    AuditableResourceType.IdentityResource,
                                    identityResAudit.Identifier,
                                    identityResAudit.ImportedResource.DisplayName,
                                    new FormattedString("ImportUpdatedIdentityResource",
                                    resourceActor.DisplayName,
                                    identityResAudit.ImportedResource.DisplayName,
                                    oldNewDiff));
            }
        }

        private void AuditImportedProtectedResource(ImportResourceReport<BusinessLogicResources.ApiResource> protectedResAudit, ResourceActor resourceActor)
        {
            if (protectedResAudit.Action == ImportAction.Created)
            {
                audit.RecordSuccess("ActionImportCreate",
                                    AuditableResourceType.ProtectedResource,
                                    protectedResAudit.Identifier,
                                    protectedResAudit.ImportedResource.DisplayName,
                                    new FormattedString("ImportCreatedProtectedResource",
                                    resourceActor.DisplayName,
                                    protectedResAudit.ImportedResource.DisplayName));
            }
            else if (protectedResAudit.Action == ImportAction.Updated)
            {
                // ToDto gets null on both sides, so the two DTOs are built with the same argument
                // and differ only by resource data.
                var oldNewDiff = auditDescriptionService.BuildUpdateDifferencesDescription(protectedResAudit.ExistingResource.ToDto(null), protectedResAudit.ImportedResource.ToDto(null));
                audit.RecordSuccess("ActionImportUpdate",
                                    AuditableResourceType.ProtectedResource,
                                    protectedResAudit.Identifier,
                                    protectedResAudit.ImportedResource.DisplayName,
                                    new FormattedString("ImportUpdatedProtectedResource",
                                    resourceActor.DisplayName,
                                    protectedResAudit.ImportedResource.DisplayName,
                                    oldNewDiff));
            }
        }

        /// <summary>
        /// Claim types are labelled by Name rather than DisplayName, both in the record and in the
        /// message.
        /// </summary>
        private void AuditImportedClaimType(ImportResourceReport<BusinessLogicResources.ClaimType> claimTypeAudit, ResourceActor resourceActor)
        {
            if (claimTypeAudit.Action == ImportAction.Created)
            {
                audit.RecordSuccess("ActionImportCreate",
                                    AuditableResourceType.ClaimType,
                                    claimTypeAudit.Identifier,
                                    claimTypeAudit.ImportedResource.Name,
                                    new FormattedString("ImportCreatedClaimType",
                                    resourceActor.DisplayName,
                                    claimTypeAudit.ImportedResource.Name));
            }
            else if (claimTypeAudit.Action == ImportAction.Updated)
            {
                var oldNewDiff = auditDescriptionService.BuildUpdateDifferencesDescription(claimTypeAudit.ExistingResource.ToDto(), claimTypeAudit.ImportedResource.ToDto());
                audit.RecordSuccess("ActionImportUpdate",
                                    AuditableResourceType.ClaimType,
                                    claimTypeAudit.Identifier,
                                    claimTypeAudit.ImportedResource.Name,
                                    new FormattedString("ImportUpdatedClaimType",
                                    resourceActor.DisplayName,
                                    claimTypeAudit.ImportedResource.Name,
                                    oldNewDiff));
            }
        }
    }
}
