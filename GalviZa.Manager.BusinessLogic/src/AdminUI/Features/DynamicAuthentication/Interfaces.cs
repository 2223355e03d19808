/*
 * Contracts for managing dynamic identity-provider schemes, each looked up, updated and deleted by
 * its scheme name. IDynamicAuthenticationService is the outer API. It takes a page number and size
 * and returns a PagedResult. It also swaps or removes service-provider certificates.
 * IDynamicAuthStore offers matching lookup and write members, but it takes a Pagination and
 * returns an integer paired with the items. IDynamicAuthServiceMapper converts between
 * DynamicAuthenticationModel and a provider entity type T.
 */
using GalviZa.Manager.BusinessLogic.Shared.Models;

using GalviZa.Manager.BusinessLogic.Entities.CydetraIdentityProvider;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Models.SAML;
using Cydetra.Saml.DuendeIdentityServer.Models;
using DynamicAuthenticationErrors = GalviZa.Manager.BusinessLogic.Logic.Services.CydetraIdentityProvider.DynamicAuthenticationErrors;

namespace AdminUI.Features.DynamicAuthentication;

public interface IDynamicAuthServiceMapper<T>
{
    /// <summary>
    /// The existing entity is optional and defaults to default(T), so callers can convert into a
    /// fresh entity or into one they already hold.
    /// </summary>
    T ToIdentityProviderEntity(DynamicAuthenticationModel dynamicAuthenticationModel, T existingIdPEntity = default);
    DynamicAuthenticationModel ToDynamicAuthModel(T identityProviderEntity);

}

public interface IDynamicAuthenticationService
{
    Task<bool> IsValid();
    Task<PagedResult<DynamicAuthenticationModel>> Get(int page, int pageSize, string scheme, string filters=null);
    Task<DynamicAuthenticationModel> GetByScheme(string name);
    Task<DynamicAuthenticationModel> Create(DynamicAuthenticationModel dynamicAuthModel);
    Task<DynamicAuthenticationModel> Update(DynamicAuthenticationModel dynamicAuthModel);
    Task Delete(string scheme);
    /// <summary>
    /// whichCert chooses whether the signing or the encryption certificate of the scheme is
    /// affected.
    /// </summary>
    Task RemoveSpCertificate(string scheme, SpCertificates whichCert);
    Task<CertificateDescriptionDTO> ReplaceSpCertificate(string scheme, CertificateUploadDto certificateUploadDto,
        SpCertificates whichCert);
}


/// <summary>
/// Values are pinned explicitly, so reordering members does not change their numbers.
/// </summary>
public enum DynamicAuthenticationType
{
    OIDC = 0,
    SAML = 1
}

public enum SpCertificates
{
    SigningCert = 0,
    EncryptionCert = 1
}

public interface IDynamicAuthStore
{
    Task<bool> IsValid();
    
    Task<DynamicAuthenticationModel> GetByScheme(string scheme);
    /// <summary>
    /// Unlike the service's Get, paging arrives as a Pagination and the result is a tuple rather
    /// than a PagedResult.
    /// </summary>
    Task<(int, IEnumerable<DynamicAuthenticationModel>)> Get(Pagination pagination, string scheme, string filters=null);
    Task<DynamicAuthenticationModel> Add(DynamicAuthenticationModel dynamicAuthModel);
    Task<DynamicAuthenticationModel> Update(DynamicAuthenticationModel dynamicAuthModel);
    Task Delete(string scheme);
}
