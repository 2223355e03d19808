/*
 * Records audit events for SAML service provider operations through the shared audit recorder.
 * Each success records an action key, the Client resource type, the provider's identifier and
 * name, and a localisable FormattedString built from a message key, the current actor's display
 * name and operation details such as certificate thumbprints. Failures usually carry only the
 * client id and an empty name. The update path asks the description service for a property diff
 * before recording.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Auditing;
using CYDETRA.Audit;

namespace GalviZa.Manager.UI.Services.Auditing;

internal class AuditSamlServiceProviderConfiguration : IAuditSamlServiceProviderConfiguration
{
    private readonly IRecordAuditEventsService recordAudits;

    private readonly IAuditDescriptionService auditDescriptionService;

    public AuditSamlServiceProviderConfiguration(IRecordAuditEventsService recordAudits, IAuditDescriptionService auditDescriptionService)
    {
        this.recordAudits = recordAudits ?? throw new ArgumentNullException(nameof(recordAudits));
        this.auditDescriptionService = auditDescriptionService ?? throw new ArgumentNullException(nameof(auditDescriptionService));
    }

    public void RecordGetSuccess(ISamlServiceProvider client)
    {
        // Only this method checks its argument; the others dereference their result objects
        // directly.
        if (client is null)
        {
            throw new ArgumentNullException(nameof(client));
        }

        // The identifier is assumed to be set on any provider that was successfully fetched.
        recordAudits.RecordSuccess("ActionGetSamlClientById", AuditableResourceType.Client, client.Identifier!,
            client.Name, new FormattedString("SuccessSamlGetClientById", recordAudits.GetResourceActor().DisplayName, client.Name));
    }

    public void RecordGetFailure(string clientId)
    {
        // Only the id is known on failure, so the resource name is recorded as empty.
        recordAudits.RecordFailure("ActionGetSamlClientById", AuditableResourceType.Client, clientId, "");
    }

    public void RecordUpdateSuccess(SamlServiceProviderUpdateResult update)
    {
        // The description service also returns an empty string when building the diff throws.
        var description = auditDescriptionService.BuildUpdateDifferencesDescription(update.Previous, update.Current);
        if (description == string.Empty) {
            // An empty diff, whether no property changed or the diff failed, is recorded as the
            // "NoChanges" key so the message always has a description argument.
            description = "NoChanges";
        }
        recordAudits.RecordSuccess("ActionPutSamlClientById", AuditableResourceType.Client, update.Current.Identifier!,
            update.Current.Name, new FormattedString("SuccessSamlPutClientById", recordAudits.GetResourceActor().DisplayName, update.Current.Name, description));
    }

    public void RecordUpdateFailed(string clientId)
    {
        recordAudits.RecordFailure("ActionPutSamlClientById", AuditableResourceType.Client, clientId, "");
    }

    public void RecordSetEncryptionCertificateSuccess(CertificateUpdateResult update)
    {
        // Setting a first certificate and replacing one share the same action key; only the
        // message differs.
        recordAudits.RecordSuccess("ActionPutSamlClientEncryptionCert", AuditableResourceType.Client, update.Client.Identifier!,
            update.Client.Name, new FormattedString("SuccessSamlPutEncryptionCert", recordAudits.GetResourceActor().DisplayName, update.Client.Name, update.To.Thumbprint));
    }

    public void RecordReplaceEncryptionCertificateSuccess(CertificateUpdateResult update)
    {
        // The replace message carries both the old and the new thumbprint, read from update.From
        // and update.To.
        recordAudits.RecordSuccess("ActionPutSamlClientEncryptionCert", AuditableResourceType.Client, update.Client.Identifier!,
            update.Client.Name, new FormattedString("SuccessSamlPutEncryptionCertReplace", recordAudits.GetResourceActor().DisplayName, update.Client.Name, update.From.Thumbprint, update.To.Thumbprint));
    }

    public void RecordSetEncryptionCertificateFailed(string clientId)
    {
        // Unlike most failures, this one also attaches a message naming the actor.
        recordAudits.RecordFailure("ActionPutSamlClientEncryptionCert", AuditableResourceType.Client, clientId, "", new FormattedString("FailureSamlPutEncryptionCert", recordAudits.GetResourceActor().DisplayName));
    }

    public void RecordAddSigningCertificateSuccess(AddCertificateResult addResult)
    {
        recordAudits.RecordSuccess("ActionPostSamlClientSigningCertificate", AuditableResourceType.Client, addResult.Client.Identifier!,
            addResult.Client.Name, new FormattedString("SuccessSamlPostSigningCert", recordAudits.GetResourceActor().DisplayName, addResult.Client.Name, addResult.Certificate.Thumbprint));
    }

    public void RecordAddSigningCertificateFailed(string clientId)
    {
        // The message key for a failed add differs from the action key's wording; both strings are
        // looked up elsewhere.
        recordAudits.RecordFailure("ActionPostSamlClientSigningCertificate", AuditableResourceType.Client, clientId, "", new FormattedString("FailureSamlPutSigningCert", recordAudits.GetResourceActor().DisplayName));
    }

    public void RecordRemoveSigningCertificateSuccess(RemoveCertificateResult removeResult)
    {
        recordAudits.RecordSuccess("ActionDeleteSamlClientSigningCertificate", AuditableResourceType.Client, removeResult.Client.Identifier!,
            removeResult.Client.Name, new FormattedString("SuccessSamlDeleteSigningCert", recordAudits.GetResourceActor().DisplayName, removeResult.Client.Name, removeResult.Thumbprint));
    }

    public void RecordRemoveSigningCertificateFailed(string clientId)
    {
        recordAudits.RecordFailure("ActionDeleteSamlClientSigningCertificate", AuditableResourceType.Client, clientId, "");
    }

    public void RecordRemoveEncryptionCertificateSuccess(RemoveCertificateResult removeResult)
    {
        recordAudits.RecordSuccess("ActionDeleteSamlClientEncryptionCert", AuditableResourceType.Client, removeResult.Client.Identifier!,
            removeResult.Client.Name, new FormattedString("SuccessSamlDeleteEncryptionCert", recordAudits.GetResourceActor().DisplayName, removeResult.Client.Name, removeResult.Thumbprint));
    }

    public void RecordRemoveEncryptionCertificateFailed(string clientId)
    {
        recordAudits.RecordFailure("ActionDeleteSamlClientEncryptionCert", AuditableResourceType.Client, clientId, "");
    }

    public void RecordUnauthorisedFailure(string clientId, string clientName)
    {
        // Unauthorised attempts are recorded under the get action key whatever operation was
        // attempted.
        recordAudits.RecordUnauthorizedFailure("ActionGetSamlClientById", AuditableResourceType.Client, clientId, clientName);
    }

}
