/*
 * Service contract for managing dynamic authentication schemes: paged listing, lookup, create,
 * update and delete, plus removing or replacing a scheme's Sp certificates.
 */
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Models.SAML;

namespace AdminUI.Features.DynamicAuthentication;

public interface IDynamicAuthenticationService
{
    Task<bool> IsValid();
    Task<PagedResult<DynamicAuthenticationModel>> Get(int page, int pageSize, string scheme, string? filters = null);
    Task<DynamicAuthenticationModel> GetByScheme(string name);
    Task<DynamicAuthenticationModel> Create(DynamicAuthenticationModel dynamicAuthModel);
    Task<DynamicAuthenticationModel> Update(DynamicAuthenticationModel dynamicAuthModel);
    Task Delete(string scheme);
    /// <summary>
    /// SpCertificates selects the signing or the encryption certificate; a replacement uploads a
    /// CertificateUploadDto and returns a CertificateDescriptionDTO, while a removal returns
    /// nothing.
    /// </summary>
    Task RemoveSpCertificate(string scheme, SpCertificates whichCert);
    Task<CertificateDescriptionDTO> ReplaceSpCertificate(string scheme, CertificateUploadDto certificateUploadDto, SpCertificates whichCert);
}
