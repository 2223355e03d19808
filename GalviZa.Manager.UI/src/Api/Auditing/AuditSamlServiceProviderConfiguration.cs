/*
 * Writes audit records for operations on SAML service provider clients: reading one by id,
 * updating it, setting, replacing or removing its encryption certificate, and adding or removing
 * signing certificates. Each method forwards to the injected audit-events service with a fixed
 * action constant, the Client resource type, and the client's identifier and name. Success records
 * also carry a FormattedString built from a description constant, the current actor's display name
 * and details of the operation. Success methods take the result object of the operation, while
 * failure methods take only the client id and pass an empty name. The description service is used
 * only when an update is recorded, to describe what changed.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using CYDETRA.Audit;
using System;

namespace GalviZa.Manager.Api.Auditing
{
    /// <summary>
    /// Keeps no per-call state; every method reads the actor from the audit service at the moment
    /// it records.
    /// </summary>
    internal class AuditSamlServiceProviderConfiguration : IAuditSamlServiceProviderConfiguration
    {
        private readonly IRecordAuditEventsService recordAudits;
        private readonly IAuditDescriptionService auditDescriptionService;

        /// <summary>
        /// Both dependencies are required; a null one throws ArgumentNullException at construction
        /// rather than when the first event is recorded.
        /// </summary>
        public AuditSamlServiceProviderConfiguration(IRecordAuditEventsService recordAudits, IAuditDescriptionService auditDescriptionService)
        {
            this.recordAudits = recordAudits ?? throw new ArgumentNullException(nameof(recordAudits));
            this.auditDescriptionService = auditDescriptionService ?? throw new ArgumentNullException(nameof(auditDescriptionService));
        }

        public void RecordGetSuccess(ISamlServiceProvider client)
        {
            // This is the only method here that checks its argument; a null client throws
            // ArgumentNullException before anything is recorded.
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // The actor's display name is fetched at call time and comes before the client name in
            // the description arguments.
            recordAudits.RecordSuccess(
                AuditActions.ActionGetSamlClientById,
                AuditableResourceType.Client,
                client.Identifier,
                client.Name,
                new FormattedString(AuditDescriptions.SuccessSamlGetClientById, recordAudits.GetResourceActor().DisplayName, client.Name));
        }

        /// <summary>
        /// Records under the same get-by-id action as the success path, but with an empty name and
        /// no description, because only the id is available.
        /// </summary>
        public void RecordGetFailure(string clientId)
        {
            recordAudits.RecordFailure(
                AuditActions.ActionGetSamlClientById,
                AuditableResourceType.Client,
                clientId,
                string.Empty);
        }

        /// <summary>
        /// update and update.Current must be non-null; the description service compares Previous
        /// with Current and returns a text of their differences.
        /// </summary>
        public void RecordUpdateSuccess(SamlServiceProviderUpdateResult update)
        {
            string differencesDescription = auditDescriptionService.BuildUpdateDifferencesDescription(update.Previous, update.Current);
            // An empty differences text is replaced with the NoChanges description, so an update
            // that changed nothing still records a readable description instead of a blank.
            if (differencesDescription == string.Empty)
            {
                differencesDescription = AuditDescriptions.NoChanges;
            }

            // Identifier and name are taken from the current state, so a renamed client is logged
            // under its new name.
            recordAudits.RecordSuccess(
                AuditActions.ActionPutSamlClientById,
                AuditableResourceType.Client,
                update.Current.Identifier,
                update.Current.Name,
                new FormattedString(AuditDescriptions.SuccessSamlPutClientById, recordAudits.GetResourceActor().DisplayName, update.Current.Name, differencesDescription)
            );
        }

        public void RecordUpdateFailed(string clientId)
        {
            recordAudits.RecordFailure(
                AuditActions.ActionPutSamlClientById,
                AuditableResourceType.Client,
                clientId,
                string.Empty);
        }

        /// <summary>
        /// Shares its action with the replace method below; only the description differs, and here
        /// it names just the new certificate's thumbprint.
        /// </summary>
        public void RecordSetEncryptionCertificateSuccess(CertificateUpdateResult update)
        {
            recordAudits.RecordSuccess(
                AuditActions.ActionPutSamlClientEncryptionCert,
                AuditableResourceType.Client,
                update.Client.Identifier,
                update.Client.Name,
                new FormattedString(AuditDescriptions.SuccessSamlPutEncryptionCert, recordAudits.GetResourceActor().DisplayName, update.Client.Name, update.To.Thumbprint)
            );
        }        
        
        /// <summary>
        /// The description carries both the old (From) and the new (To) thumbprints, so update.From
        /// must be non-null when this method is called.
        /// </summary>
        public void RecordReplaceEncryptionCertificateSuccess(CertificateUpdateResult update)
        {
            recordAudits.RecordSuccess(
                AuditActions.ActionPutSamlClientEncryptionCert,
                AuditableResourceType.Client,
                update.Client.Identifier,
                update.Client.Name,
                new FormattedString(AuditDescriptions.SuccessSamlPutEncryptionCertReplace, recordAudits.GetResourceActor().DisplayName, update.Client.Name, update.From.Thumbprint, update.To.Thumbprint)
            );
        }

        /// <summary>
        /// Unlike the get and update failures, this failure passes a description naming the actor.
        /// </summary>
        public void RecordSetEncryptionCertificateFailed(string clientId)
        {
            recordAudits.RecordFailure(
                AuditActions.ActionPutSamlClientEncryptionCert,
                AuditableResourceType.Client,
                clientId,
                string.Empty,
                new FormattedString(AuditDescriptions.FailureSamlPutEncryptionCert, recordAudits.GetResourceActor().DisplayName)
            );
        }

        /// <summary>
        /// The thumbprint comes from the added certificate object, whereas the removal methods take
        /// it directly from their result.
        /// </summary>
        public void RecordAddSigningCertificateSuccess(AddCertificateResult addResult)
        {
            recordAudits.RecordSuccess(
                AuditActions.ActionPostSamlClientSigningCertificate,
                AuditableResourceType.Client,
                addResult.Client.Identifier,
                addResult.Client.Name,
                new FormattedString(AuditDescriptions.SuccessSamlPostSigningCert, recordAudits.GetResourceActor().DisplayName, addResult.Client.Name, addResult.Certificate.Thumbprint)
            );
        }

        /// <summary>
        /// Recorded under the same Post action as the success path, with a description naming only
        /// the actor.
        /// </summary>
        public void RecordAddSigningCertificateFailed(string clientId)
        {
            recordAudits.RecordFailure(
                AuditActions.ActionPostSamlClientSigningCertificate,
                AuditableResourceType.Client,
                clientId,
                string.Empty,
                new FormattedString(AuditDescriptions.FailureSamlPutSigningCert, recordAudits.GetResourceActor().DisplayName)
            );
        }

        public void RecordRemoveSigningCertificateSuccess(RemoveCertificateResult removeResult)
        {
            recordAudits.RecordSuccess(
                AuditActions.ActionDeleteSamlClientSigningCertificate,
                AuditableResourceType.Client,
                removeResult.Client.Identifier,
                removeResult.Client.Name,
                new FormattedString(AuditDescriptions.SuccessSamlDeleteSigningCert, recordAudits.GetResourceActor().DisplayName, removeResult.Client.Name, removeResult.Thumbprint)
            );
        }

        /// <summary>
        /// No description is passed for this failure, as with the get and update failures.
        /// </summary>
        public void RecordRemoveSigningCertificateFailed(string clientId)
        {
            recordAudits.RecordFailure(
                AuditActions.ActionDeleteSamlClientSigningCertificate,
                AuditableResourceType.Client,
                clientId,
                string.Empty
            );
        }

        public void RecordRemoveEncryptionCertificateSuccess(RemoveCertificateResult removeResult)
        {
            recordAudits.RecordSuccess(
                AuditActions.ActionDeleteSamlClientEncryptionCert,
                AuditableResourceType.Client,
                removeResult.Client.Identifier,
                removeResult.Client.Name,
                new FormattedString(AuditDescriptions.SuccessSamlDeleteEncryptionCert, recordAudits.GetResourceActor().DisplayName, removeResult.Client.Name, removeResult.Thumbprint)
            );
        }

        public void RecordRemoveEncryptionCertificateFailed(string clientId)
        {
            recordAudits.RecordFailure(
                AuditActions.ActionDeleteSamlClientEncryptionCert,
                AuditableResourceType.Client,
                clientId,
                string.Empty
            );
        }

        /// <summary>
        /// Records under the get-by-id action whatever operation was refused, and, unlike the other
        /// failures, passes the caller's client name instead of an empty string.
        /// </summary>
        public void RecordUnauthorisedFailure(string clientId, string clientName)
        {
            recordAudits.RecordUnauthorizedFailure(
                AuditActions.ActionGetSamlClientById,
                AuditableResourceType.Client,
                clientId,
                clientName
            );
        }
    }
}
