/*
 * Audit hooks for SAML service provider configuration, with success and failure calls for get,
 * update, encryption certificate changes, signing certificate changes and unauthorized access.
 * Success calls take the operation's result; failure calls take the client id, plus the name when
 * unauthorized.
 */
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;

namespace GalviZa.Manager.BusinessLogic.Services.Auditing;

public interface IAuditSamlServiceProviderConfiguration
{
    void RecordGetSuccess(ISamlServiceProvider serviceProvider);
    void RecordGetFailure(string clientId);
    void RecordUpdateSuccess(SamlServiceProviderUpdateResult update);
    void RecordUpdateFailed(string clientId);
    void RecordSetEncryptionCertificateSuccess(CertificateUpdateResult expectedResult);
    /// <summary>
    /// An encryption success is recorded as either a set or a replace, and both take a
    /// CertificateUpdateResult.
    /// </summary>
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
