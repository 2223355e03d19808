/*
 * Turns the outcome of an import into audit entries. Validation and failure events are logged
 * against the import resource type, while a completed import is walked resource by resource. Each
 * created resource gets a creation entry with its name, and each updated one gets an entry
 * describing the differences between its existing and imported versions. The description service
 * builds these from DTOs or from mapped protocol settings. The acting user is looked up once and
 * shared by every entry of one import.
 */
using GalviZa.Manager.Auditing;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Mappers;
using CYDETRA.Audit;
using System;

namespace GalviZa.Manager.UI.Duende.Services.Auditing
{
    public class RecordImportAuditEventsService : IRecordImportAuditEventsService
    {
        private readonly IRecordAuditEventsService audit;
        private readonly IAuditDescriptionService auditDescriptionService;
        /// <summary>
        /// The mappers turn stored SAML service provider and WS-Fed relying party settings into
        /// comparable forms before their differences are described.
        /// </summary>
        private readonly IServiceProviderMapper serviceProviderMapper;
        private readonly IWsFedRelyingPartyMapper relyingPartyMapper;

        /// <summary>
        /// The public constructor supplies the default mappers, while the internal one accepts them
        /// directly; every dependency must be non-null.
        /// </summary>
        public RecordImportAuditEventsService(IRecordAuditEventsService audit, IAuditDescriptionService auditDescriptionService) : this(audit, auditDescriptionService, new ServiceProviderMapper(), new WsFedRelyingPartyMapper())
        {
        }

        internal RecordImportAuditEventsService(IRecordAuditEventsService audit, IAuditDescriptionService auditDescriptionService, IServiceProviderMapper serviceProviderMapper, IWsFedRelyingPartyMapper relyingPartyMapper)
        {
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.auditDescriptionService = auditDescriptionService ?? throw new ArgumentNullException(nameof(auditDescriptionService));
            this.serviceProviderMapper = serviceProviderMapper ?? throw new ArgumentNullException(nameof(serviceProviderMapper));
            this.relyingPartyMapper = relyingPartyMapper ?? throw new ArgumentNullException(nameof(relyingPartyMapper));
        }

        /// <summary>
        /// Failure entries use an empty identifier and name and carry no message.
        /// </summary>
        public void RecordFailure(string action) => audit.RecordFailure(action, AuditableResourceType.Import, string.Empty, string.Empty);

        public void RecordUnauthorizedFailure(string action) => audit.RecordUnauthorizedFailure(action, AuditableResourceType.Import, string.Empty, string.Empty);

        /// <summary>
        /// The validation success message names only the acting user.
        /// </summary>
        public void RecordImportValidationSuccess() => audit.RecordSuccess("ActionValidateImport", AuditableResourceType.Import, string.Empty, string.Empty, new FormattedString("SuccessValidatedImport", audit.GetResourceActor().DisplayName));

        /// <summary>
        /// Entries are written in a fixed order: all clients, then identity resources, then
        /// protected resources, then claim types, each in report order. A null report throws before
        /// anything is recorded, and if a later entry throws, the earlier entries have already been
        /// passed to the audit service.
        /// </summary>
        public void RecordCompleteImportSuccess(ImportAuditReport importReport)
        {
            if (importReport is null)
            {
                throw new ArgumentNullException(nameof(importReport));
            }
            // The actor is fetched once, so every entry of this import shows the same actor and
            // the service is not queried per resource.
            var resourceActor = audit.GetResourceActor();
            foreach (var clientAudit in importReport.Clients)
            {
                this.AuditImportedClient(clientAudit, resourceActor);
            }
            foreach (var identityResAudit in importReport.IdentityResources)
            {
                this.AuditImportedIdentityResource(identityResAudit, resourceActor);
            }
            foreach (var protectedResAudit in importReport.ProtectedResources)
            {
                this.AuditImportedProtectedResource(protectedResAudit, resourceActor);
            }
            foreach (var claimTypeAudit in importReport.ClaimTypes)
            {
                this.AuditImportedClaimType(claimTypeAudit, resourceActor);
            }
        }

        /// <summary>
        /// Only the Created and Updated actions produce an entry; any other action value is passed
        /// over silently.
        /// </summary>
        private void AuditImportedClient(ImportResourceReport<ClientWithExtensions> clientAudit, ResourceActor resourceActor)
        {
            if (clientAudit.Action == ImportAction.Created)
            {
                // The client name serves both as the entry's resource name and as a message
                // argument.
                audit.RecordSuccess("ActionImportCreate", AuditableResourceType.Client, clientAudit.Identifier, clientAudit.ImportedResource.Client.ClientName, new FormattedString("ImportCreatedClient",
                    resourceActor.DisplayName, clientAudit.ImportedResource.Client.ClientName));
            }

            else if (clientAudit.Action == ImportAction.Updated)
            {
                // The base description compares the general client settings; protocol-specific
                // differences are appended after it.
                var auditDescription = this.auditDescriptionService.BuildUpdateDifferencesDescription(clientAudit.ExistingResource.Client.ToDto(), clientAudit.ImportedResource.Client.ToDto());
                // The client type is taken from the imported version, so protocol settings are
                // compared using the mapper for the imported type.
                if (clientAudit.ImportedResource.Client.ClientType == BusinessLogic.Entities.Services.GenericClientType.Saml)
                {
                    // The SAML service providers are mapped before comparison, with the existing
                    // one first and the imported one second.
                    var samlDifferences = this.auditDescriptionService.BuildUpdateDifferencesDescription(this.serviceProviderMapper.Map(clientAudit.ExistingResource.ServiceProvider), this.serviceProviderMapper.Map(clientAudit.ImportedResource.ServiceProvider));
                    if (samlDifferences != string.Empty)
                    {
                        // The parts are joined with ", " only when both are non-empty: base "A"
                        // with extra "B" gives "A, B", an empty base with "B" gives "B", and an
                        // empty extra leaves the base untouched.
                        auditDescription = (auditDescription != string.Empty) ? auditDescription + ", " + samlDifferences : samlDifferences;
                    }
                }
                else if (clientAudit.ImportedResource.Client.ClientType == BusinessLogic.Entities.Services.GenericClientType.WsFed)
                {
                    // The WS-Fed relying parties are mapped before comparison, with the existing
                    // one first and the imported one second.
                    var wsFedDifferences = this.auditDescriptionService.BuildUpdateDifferencesDescription(this.relyingPartyMapper.Map(clientAudit.ExistingResource.RelyingParty), this.relyingPartyMapper.Map(clientAudit.ImportedResource.RelyingParty));
                    if (wsFedDifferences != string.Empty)
                    {
                        auditDescription = (auditDescription != string.Empty) ? auditDescription + ", " + wsFedDifferences : wsFedDifferences;
                    }
                }
                // An update that changed nothing still gets an entry, with the placeholder
                // "NoChanges" as its description.
                if (auditDescription == string.Empty)
                {
                    auditDescription = "NoChanges";
                }
                // The update entry passes the actor, the client name and the combined description
                // to the message, in that order.
                audit.RecordSuccess("ActionImportUpdate", AuditableResourceType.Client, clientAudit.Identifier, clientAudit.ImportedResource.Client.ClientName, new FormattedString("ImportUpdatedClient",
                    resourceActor.DisplayName, clientAudit.ImportedResource.Client.ClientName, auditDescription));
            }
        }

        /// <summary>
        /// Identity resources are named by display name; unlike clients, an empty difference
        /// description is passed to the message as is, with no placeholder.
        /// </summary>
        private void AuditImportedIdentityResource(ImportResourceReport<BusinessLogic.Entities.Services.IdentityResource> identityResAudit, ResourceActor resourceActor)
        {
            if (identityResAudit.Action == ImportAction.Created)
            {
                audit.RecordSuccess("ActionImportCreate", AuditableResourceType.IdentityResource, identityResAudit.Identifier, identityResAudit.ImportedResource.DisplayName,
                    new FormattedString("ImportCreatedIdentityResource", resourceActor.DisplayName, identityResAudit.ImportedResource.DisplayName));
            }

            else if (identityResAudit.Action == ImportAction.Updated)
            {
                var auditDescription = this.auditDescriptionService.BuildUpdateDifferencesDescription(identityResAudit.ExistingResource.ToDto(), identityResAudit.ImportedResource.ToDto());
                audit.RecordSuccess("ActionImportUpdate", AuditableResourceType.IdentityResource, identityResAudit.Identifier, identityResAudit.ImportedResource.DisplayName,
                    new FormattedString("ImportUpdatedIdentityResource", resourceActor.DisplayName, identityResAudit.ImportedResource.DisplayName, auditDescription));
            }
        }

        /// <summary>
        /// Mirrors the identity resource handling, but records under the protected resource type
        /// with its own message keys.
        /// </summary>
        private void AuditImportedProtectedResource(ImportResourceReport<BusinessLogic.Entities.Services.ApiResource> protectedResAudit, ResourceActor resourceActor)
        {
            if (protectedResAudit.Action == ImportAction.Created)
            {
                // Creation entries use the protected resource's display name and carry no
                // difference description.
                audit.RecordSuccess("ActionImportCreate", AuditableResourceType.ProtectedResource, protectedResAudit.Identifier, protectedResAudit.ImportedResource.DisplayName,
                    new FormattedString("ImportCreatedProtectedResource", resourceActor.DisplayName, protectedResAudit.ImportedResource.DisplayName));
            }

            else if (protectedResAudit.Action == ImportAction.Updated)
            {
                var auditDescription = this.auditDescriptionService.BuildUpdateDifferencesDescription(protectedResAudit.ExistingResource.ToDto(), protectedResAudit.ImportedResource.ToDto());
                audit.RecordSuccess("ActionImportUpdate", AuditableResourceType.ProtectedResource, protectedResAudit.Identifier, protectedResAudit.ImportedResource.DisplayName,
                    new FormattedString("ImportUpdatedProtectedResource", resourceActor.DisplayName, protectedResAudit.ImportedResource.DisplayName, auditDescription));
            }
        }

        /// <summary>
        /// Claim types are named by their Name rather than a display name; otherwise they are
        /// handled like the other resource kinds, including passing an empty description unchanged.
        /// </summary>
        private void AuditImportedClaimType(ImportResourceReport<BusinessLogic.Entities.Services.ClaimType> claimTypeAudit, ResourceActor resourceActor)
        {
            if (claimTypeAudit.Action == ImportAction.Created)
            {
                audit.RecordSuccess("ActionImportCreate", AuditableResourceType.ClaimType, claimTypeAudit.Identifier, claimTypeAudit.ImportedResource.Name,
                    new FormattedString("ImportCreatedClaimType", resourceActor.DisplayName, claimTypeAudit.ImportedResource.Name));
            }

            else if (claimTypeAudit.Action == ImportAction.Updated)
            {
                // The existing version goes first and the imported one second, matching the order
                // used for every other resource kind.
                var auditDescription = this.auditDescriptionService.BuildUpdateDifferencesDescription(claimTypeAudit.ExistingResource.ToDto(), claimTypeAudit.ImportedResource.ToDto());
                audit.RecordSuccess("ActionImportUpdate", AuditableResourceType.ClaimType, claimTypeAudit.Identifier, claimTypeAudit.ImportedResource.Name,
                    new FormattedString("ImportUpdatedClaimType", resourceActor.DisplayName, claimTypeAudit.ImportedResource.Name, auditDescription));
            }
        }
    }
}
