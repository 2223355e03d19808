/*
 * Configures a client's SAML service provider, keyed by the extended client database id: lookup,
 * update, setting or removing its one encryption certificate, and adding signing certificates
 * singly or in bulk or removing one by thumbprint.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using GalviZa.Manager.Models.SAML;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
public interface IConfigureSamlServiceProvider
{
    Task<ISamlServiceProvider> FindServiceProviderByClientDbId(string extendedClientDbId);
    Task<SamlServiceProviderUpdateResult> UpdateServiceProviderForClient(ServiceProviderUpdateRequest serviceProviderUpdateRequest);
    Task<CertificateUpdateResult> SetEncryptionCertificate(string extendedClientDbId, X509Certificate2 certificate);
    Task<AddCertificateResult> AddSigningCertificate(string extendedClientDbId, X509Certificate2 certificate);
    Task<AddCertificateResult> AddSigningCertificates(string extendedClientDbId, List<X509Certificate2> certificates);
    Task<RemoveCertificateResult> RemoveSigningCertificate(string extendedClientDbId, string thumbprint);
    /// <summary>
    /// Takes no thumbprint, matching the single EncryptionCertificate on ISamlServiceProvider.
    /// </summary>
    Task<RemoveCertificateResult> RemoveEncryptionCertificate(string extendedClientDbId);
}
