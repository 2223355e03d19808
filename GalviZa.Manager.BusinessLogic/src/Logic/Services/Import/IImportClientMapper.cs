/*
 * Maps import/export models onto stored entities: a client together with its WS-Federation relying
 * party and optional SAML service provider, identity and protected resources, protected resource
 * scopes, API scopes and claim types.
 */
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;
using Cydetra.Saml.Models;
using Cydetra.WsFederation.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public interface IImportClientMapper
{
    /// <summary>
    /// Takes an ILookupNormalizer, as does the identity resource mapping; none of the other
    /// mappings take one.
    /// </summary>
    Client MapExportClient(ImportExportClient exportClient, ILookupNormalizer normalizer);
    RelyingParty MapExportRelyingParty(ImportExportClient exportClient);
    /// <summary>
    /// The result is nullable, unlike the relying party mapping, so callers must handle null.
    /// </summary>
    ServiceProvider? MapExportServiceProvider(ImportExportClient exportClient);
    IdentityResource MapExportIdentityResource(ImportExportIdentityResource exportIdentityResource, ILookupNormalizer normalizer);
    ApiResource MapExportProtectedResource(ImportExportProtectedResource exportProtectedResource);
    ClaimType MapExportClaimType(ImportExportClaimType exportClaimType);
    IEnumerable<ApiResourceScope> MapExportProtectedResourceScopes(ImportExportProtectedResource importProtectedResource);
    Scope MapExportApiScope(ImportExportScope importExportScope);
}
