/*
 * Declares endpoints for dynamic authentication schemes, keyed by scheme name. They cover
 * validation, paged listing (page 1 of 25 by default) with scheme and filter text, create, update,
 * delete, and replacing or removing SP signing and encryption certificates. They also fetch a
 * discovery document for an authority and validate a metadata URL.
 */
using AdminUI.Features.DynamicAuthentication;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Controllers.Internal;

public interface IDynamicAuthenticationInternalController
{
    Task<IActionResult> Validate();

    Task<IActionResult> Get(int page = 1, int pageSize = 25, string? scheme = null, string? filters = null);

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
