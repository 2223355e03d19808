/*
 * Declares async dynamic authentication actions keyed by scheme name: create, update, delete,
 * paged listing, validation, replacing and removing service-provider certificates, and lookups of
 * discovery documents and metadata addresses.
 */
using AdminUI.Features.DynamicAuthentication;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

public interface IDynamicAuthenticationInternalController
{

    Task<IActionResult> Validate();
    /// <summary>
    /// Defaults to page 1 and 25 items; scheme and filters are optional strings.
    /// </summary>
    Task<IActionResult> Get(int page = 1, int pageSize = 25, string? scheme = null, string? filters = null);

    Task<IActionResult> GetByScheme(string scheme);

    Task<IActionResult> Create(DynamicAuthenticationDto dynamicAuthentication);

    Task<IActionResult> Update(string scheme, DynamicAuthenticationDto dynamicAuthentication);


    Task<IActionResult> Delete(string scheme);

    /// <summary>
    /// Signing and encryption certificates each have separate replace and remove actions, all
    /// addressed by scheme.
    /// </summary>
    Task<IActionResult> ReplaceSpSigningCertificate(string scheme, CertificateUploadDto certificateUploadDto);
    Task<IActionResult> ReplaceSpEncryptionCertificate(string scheme, CertificateUploadDto certificateUploadDto);
    Task<IActionResult> RemoveSpSigningCertificate(string scheme);

    Task<IActionResult> RemoveSpEncryptionCertificate(string scheme);



    Task<IActionResult> GetDiscDoc(string authority);

    Task<IActionResult> ValidateMetadataAddr(string metadataUrl);

}
