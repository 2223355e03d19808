/*
 * Declares the asynchronous action contract for managing authentication entries keyed by a scheme
 * string. It covers validation, paged listing, lookup, create, update and delete, replacing and
 * removing certificates, and two lookups driven by an authority or a metadata address. Every
 * member returns Task<IActionResult>, so status codes and bodies are left to the implementing
 * class.
 */
using System.Threading.Tasks;
using AdminUI.Features.DynamicAuthentication;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.IdentityServer.Controllers.Internal
{
    public interface IDynamicAuthenticationInternalController
    {
        Task<IActionResult> Validate();
        /// <summary>
        /// These defaults apply only when the call is made through this interface type, because C#
        /// takes optional values from the caller's static type.
        /// </summary>
        Task<IActionResult> Get(int page = 1, int pageSize = 25, string scheme = null, string filters = null);
        Task<IActionResult> GetByScheme(string scheme);
        Task<IActionResult> Create(DynamicAuthenticationDto dynamicAuthentication);
        Task<IActionResult> Update(string scheme, DynamicAuthenticationDto dynamicAuthentication);
        Task<IActionResult> Delete(string scheme);
        Task<IActionResult> ReplaceSpSigningCertificate(string scheme, CertificateUploadDto certificateUploadDto);
        Task<IActionResult> ReplaceSpEncryptionCertificate(string scheme, CertificateUploadDto certificateUploadDto);
        Task<IActionResult> RemoveSpSigningCertificate(string scheme);
        Task<IActionResult> RemoveSpEncryptionCertificate(string scheme);

        Task<IActionResult> GetDiscDoc(string authority);
        Task<IActionResult> ValidateMetadataAddr(string metadataUrl);
    }
}
