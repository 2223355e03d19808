/*
 * Writes audit records for reads, updates and certificate changes on SAML service provider
 * clients. Each method forwards to the audit events service with an action key, the Client
 * resource type and the client identifier. Success records also pass the client name and a
 * FormattedString whose first argument is the current actor's display name from GetResourceActor.
 * Update success adds a property-by-property diff of the previous and current provider from the
 * description service. Failure methods receive only a client id, so they log an empty resource
 * name.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using CYDETRA.Audit;
using System;

namespace GalviZa.Manager.Auditing
{
    /// <summary>
    /// The constructor requires both dependencies and throws ArgumentNullException if either is
    /// null.
    /// </summary>
    class AuditSamlServiceProviderConfiguration : IAuditSamlServiceProviderConfiguration
    {
        private readonly IRecordAuditEventsService recordAudits;
        private readonly IAuditDescriptionService auditDescriptionService;

        public AuditSamlServiceProviderConfiguration( IRecordAuditEventsService recordAudits, IAuditDescriptionService auditDescriptionService)
        {
            this.recordAudits = recordAudits ?? throw new ArgumentNullException(nameof(recordAudits));
            this.auditDescriptionService = auditDescriptionService ?? throw new ArgumentNullException(nameof(auditDescriptionService));
        }

        /// <summary>
        /// A null client is rejected up front, before its Identifier and Name are read to build the
        /// record.
        /// </summary>
        public void RecordGetSuccess(ISamlServiceProvider client)
        {
            if(client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            recordAudits.RecordSuccess("ActionGetSamlClientById",
                                        AuditableResourceType.Client,
                                        client.Identifier,
                                        client.Name,
                                        new FormattedString("SuccessSamlGetClientById",
                                        recordAudits.GetResourceActor().DisplayName,
                                        client.Name));
        }
        
        public void RecordGetFailure(string clientId)
        {
            // On failure only the id is known, so the resource name is empty and no message is
            // attached.
            recordAudits.RecordFailure("ActionGetSamlClientById", AuditableResourceType.Client, clientId, "");
        }

        public void RecordUpdateSuccess(SamlServiceProviderUpdateResult update)
        {
            // The diff runs from Previous to Current, so each entry reads "old => new".
            var oldNewDatesDiff = auditDescriptionService.BuildUpdateDifferencesDescription(update.Previous, update.Current);
            // An empty string covers two cases: an update with no property differences, and a diff
            // that failed and was logged by the description service. In both cases the message
            // carries "NoChanges" instead of an empty list.
            if (oldNewDatesDiff == string.Empty)
            {
                oldNewDatesDiff = "NoChanges";
            }

            recordAudits.RecordSuccess("ActionPutSamlClientById",
                                        AuditableResourceType.Client,
                                        update.Current.Identifier,
                                        update.Current.Name,
                                        new FormattedString("SuccessSamlPutClientById",
                                        recordAudits.GetResourceActor().DisplayName,
                                        update.Current.Name,
                                        oldNewDatesDiff));            
        }

        public void RecordUpdateFailed(string clientId)
        {
            recordAudits.RecordFailure("ActionPutSamlClientById", AuditableResourceType.Client, clientId, "");
        }

        /// <summary>
        /// Setting a first encryption certificate logs only the new certificate's thumbprint.
        /// </summary>
        public void RecordSetEncryptionCertificateSuccess(CertificateUpdateResult update)
        {
            recordAudits.RecordSuccess("ActionPutSamlClientEncryptionCert",
                                        AuditableResourceType.Client,
                                        update.Client.Identifier,
                                        update.Client.Name,
                                        new FormattedString("SuccessSamlPutEncryptionCert",
                                        recordAudits.GetResourceActor().DisplayName,
                                        update.Client.Name,
                                        update.To.Thumbprint));
        }

        /// <summary>
        /// This uses the same action key as setting a certificate, but a different message that
        /// carries both the From and To thumbprints so the swap can be traced.
        /// </summary>
        public void RecordReplaceEncryptionCertificateSuccess(CertificateUpdateResult update)
        {
            recordAudits.RecordSuccess("ActionPutSamlClientEncryptionCert",
                                        AuditableResourceType.Client,
                                        update.Client.Identifier,
                                        update.Client.Name,
                                        new FormattedString("SuccessSamlPutEncryptionCertReplace",
                                        recordAudits.GetResourceActor().DisplayName,
                                        update.Client.Name,
                                        update.From.Thumbprint,
                                        update.To.Thumbprint));
        }

        /// <summary>
        /// Certificate set and add failures attach a message holding only the actor's name, while
        /// the get, update and remove failures attach none.
        /// </summary>
        public void RecordSetEncryptionCertificateFailed(string clientId)
        {
            recordAudits.RecordFailure("ActionPutSamlClientEncryptionCert", 
                                        AuditableResourceType.Client, 
                                        clientId, 
                                        "", 
                                        new FormattedString("FailureSamlPutEncryptionCert",
                                        recordAudits.GetResourceActor().DisplayName));
        }

        public void RecordAddSigningCertificateSuccess(AddCertificateResult addResult)
        {
            recordAudits.RecordSuccess("ActionPostSamlClientSigningCertificate",
                                        AuditableResourceType.Client,
                                        addResult.Client.Identifier,
                                        addResult.Client.Name,
                                        new FormattedString("SuccessSamlPostSigningCert",
                                        recordAudits.GetResourceActor().DisplayName,
                                        addResult.Client.Name,
                                        addResult.Certificate.Thumbprint));
        }

        public void RecordAddSigningCertificateFailed(string clientId)
        {
            recordAudits.RecordFailure("ActionPostSamlClientSigningCertificate",
                                        AuditableResourceType.Client,
                                        clientId,
                                        "",
                                        new FormattedString("FailureSamlPutSigningCert",
                                        recordAudits.GetResourceActor().DisplayName));
        }

        /// <summary>
        /// A removal result carries the removed certificate's thumbprint directly instead of a
        /// From/To pair.
        /// </summary>
        public void RecordRemoveSigningCertificateSuccess(RemoveCertificateResult removeResult)
        {
            recordAudits.RecordSuccess("ActionDeleteSamlClientSigningCertificate",
                                        AuditableResourceType.Client,
                                        removeResult.Client.Identifier,
                                        removeResult.Client.Name,
                                        new FormattedString("SuccessSamlDeleteSigningCert",
                                        recordAudits.GetResourceActor().DisplayName,
                                        removeResult.Client.Name,
                                        removeResult.Thumbprint));
        }

        public void RecordRemoveSigningCertificateFailed(string clientId)
        {
            recordAudits.RecordFailure("ActionDeleteSamlClientSigningCertificate", AuditableResourceType.Client, clientId, "");
        }

        /// <summary>
        /// Mirrors signing-certificate removal but under the encryption-certificate action and
        /// message keys.
        /// </summary>
        public void RecordRemoveEncryptionCertificateSuccess(RemoveCertificateResult removeResult)
        {
            recordAudits.RecordSuccess("ActionDeleteSamlClientEncryptionCert",
                                        AuditableResourceType.Client,
                                        removeResult.Client.Identifier,
                                        removeResult.Client.Name,
                                        new FormattedString("SuccessSamlDeleteEncryptionCert",
                                        recordAudits.GetResourceActor().DisplayName,
                                        removeResult.Client.Name,
                                        removeResult.Thumbprint));
        }

        public void RecordRemoveEncryptionCertificateFailed(string clientId)
        {
            recordAudits.RecordFailure("ActionDeleteSamlClientEncryptionCert", AuditableResourceType.Client, clientId, "");
        }

        /// <summary>
        /// Unauthorised attempts are recorded under the get-by-id action with the supplied client
        /// name, whatever operation was attempted.
        /// </summary>
        public void RecordUnauthorisedFailure(string clientId, string clientName)
        {
            recordAudits.RecordUnauthorizedFailure("ActionGetSamlClientById", AuditableResourceType.Client, clientId, clientName);
        }
    }
}
