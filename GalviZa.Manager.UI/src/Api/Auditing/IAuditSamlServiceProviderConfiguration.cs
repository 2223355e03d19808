/*
 * Declares audit hooks for SAML service provider configuration: reading, updating, and setting,
 * replacing, adding or removing encryption and signing certificates, plus unauthorised access.
 */
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;

namespace GalviZa.Manager.Api.Auditing
{
    public interface IAuditSamlServiceProviderConfiguration
    {
        /// <summary>
        /// Success hooks take the operation's result object. Failure hooks receive only the client
        /// id, or the id and name for unauthorised attempts.
        /// </summary>
        void RecordGetSuccess(ISamlServiceProvider serviceProvider);
        void RecordGetFailure(string clientId);
        void RecordUpdateSuccess(SamlServiceProviderUpdateResult update);
        void RecordUpdateFailed(string clientId);
        void RecordSetEncryptionCertificateSuccess(CertificateUpdateResult expectedResult);
        void RecordReplaceEncryptionCertificateSuccess(CertificateUpdateResult expectedResult);
        void RecordSetEncryptionCertificateFailed(string clientId);
        void RecordAddSigningCertificateSuccess(AddCertificateResult addCertificateResult);
        void RecordAddSigningCertificateFailed(string clientId);
        void RecordRemoveSigningCertificateSuccess(RemoveCertificateResult removeResult);
        void RecordRemoveSigningCertificateFailed(string clientId);
        void RecordRemoveEncryptionCertificateSuccess(RemoveCertificateResult expectedResult);
        void RecordRemoveEncryptionCertificateFailed(string clientId);
        void RecordUnauthorisedFailure(string clientId, string clientName);
    }
}
